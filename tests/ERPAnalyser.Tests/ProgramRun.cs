using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>
    /// Runs the program as a user does, as its own process with its input on stdin, from a new
    /// folder that holds the built program and, when asked, this assembly's plug-ins. The output
    /// ends with the exit code.
    /// </summary>
    internal static class ProgramRun
    {
        private static readonly string[] ProgramFiles = { "Brironix.ERPAnalyser.CLI.dll", "Brironix.ERPAnalyser.CLI.runtimeconfig.json", "Brironix.ERPAnalyser.CLI.deps.json", "CommandLine.dll", "Newtonsoft.Json.dll" };

        /// <summary>
        /// A new folder holding the ERP stand-in: erp/oe102a, the OpenEdge installation, and
        /// erp/ERP10, the environment beside it.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ERPAnalyserTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "erp", "oe102a"));
            Directory.CreateDirectory(Path.Combine(folder, "erp", "ERP10"));
            return folder;
        }

        public static string Run(params string[] args)
        {
            return Run("", false, args);
        }

        public static string Run(string input, bool withPlugins, params string[] args)
        {
            string programFolder = Directory.CreateDirectory(Path.Combine(NewFolder(), "program")).FullName;
            foreach (string file in ProgramFiles)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(programFolder, file));
            }
            if (withPlugins)
            {
                string plugins = Assembly.GetExecutingAssembly().Location;
                File.Copy(plugins, Path.Combine(programFolder, Path.GetFileName(plugins)));
            }

            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            startInfo.ArgumentList.Add(Path.Combine(programFolder, ProgramFiles[0]));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (Process program = Process.Start(startInfo))
            {
                var output = program.StandardOutput.ReadToEndAsync();
                var error = program.StandardError.ReadToEndAsync();
                program.StandardInput.Write(input);
                program.StandardInput.Close();
                if (!program.WaitForExit(60000))
                {
                    program.Kill(true);
                    Assert.Fail("The program did not end");
                }
                return output.Result + error.Result + $"Exit code {program.ExitCode}";
            }
        }
    }
}
