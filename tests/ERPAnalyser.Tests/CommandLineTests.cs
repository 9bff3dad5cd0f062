/*
 * Runs the program as a separate process through ProgramRun and checks its combined output for
 * three cases: usage printing, repeated prompting for a missing site ID, and refusal of a non-JSON
 * output path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    public class CommandLineTests
    {
        [Theory]
        [InlineData("--bogus")]
        [InlineData("--help")]
        public void BadOptionOrHelpPrintsTheUsageOnce(string option)
        {
            string output = ProgramRun.Run(option);

            // The usage text names --siteid, so exactly one match means the usage was printed
            // once.
            Assert.Single(Regex.Matches(output, "--siteid"));
        }

        [Fact]
        public void MissingSiteIdIsAskedUntilItIsANumberThenTheEnvironmentFromDlc()
        {
            string folder = ProgramRun.NewFolder();
            // The child process inherits this variable, which points at the OpenEdge folder beside
            // the ERP10 environment.
            Environment.SetEnvironmentVariable("DLC", Path.Combine(folder, "erp", "oe102a"));

            string output = ProgramRun.Run("abc\n0\n12\nERP10\n\n", false, "-c");

            // Three prompts appear because "abc" and "0" are both refused before "12" is accepted.
            Assert.Equal(3, Regex.Matches(output, "Enter Brironix Site ID:").Count);
            Assert.Contains("ERP Environment Name", output);
            Assert.Contains("Running Analyser against Environment ERP10", output);
            Assert.Contains("Probes Finished", output);
        }

        [Fact]
        public void OutputFileNotEndingInJsonIsRefused()
        {
            string outputFile = Path.Combine(ProgramRun.NewFolder(), "report.txt");

            string output = ProgramRun.Run("-c", "-s", "7", "-e", "ERP10", "-o", outputFile);

            Assert.Contains($"[Error] Invalid -o parameter ({outputFile})", output);
            Assert.DoesNotContain("Running Analyser", output);
            // The path is refused before the analyser runs, so no file is written.
            Assert.False(File.Exists(outputFile));
        }
    }
}
