using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>
    /// Each test gets its own portal stand-in on a free loopback port, accepting alice / secret.
    /// </summary>
    public class CloudPortalTests : IDisposable
    {
        private readonly string _folder = ProgramRun.NewFolder();
        private readonly string _address;
        private readonly Process _portal = new Process();

        public CloudPortalTests()
        {
            // Binding to port 0 lets the system choose a free loopback port, which is released
            // again so the portal can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            // Standard output is redirected so that the handler below can see the startup line.
            _portal.StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "CloudPortal.dll"), "--urls", _address, "--store", Path.Combine(_folder, "store"), "--username", "alice", "--password", "secret" })
            {
                _portal.StartInfo.ArgumentList.Add(arg);
            }
            var listening = new ManualResetEventSlim();
            _portal.OutputDataReceived += (sender, line) =>
            {
                if (line.Data != null && line.Data.Contains("Now listening"))
                {
                    listening.Set();
                }
            };
            _portal.Start();
            _portal.BeginOutputReadLine();
            // Fails the test if the line does not appear within 30 seconds.
            Assert.True(listening.Wait(30000), "The portal stand-in did not start");
        }

        public void Dispose()
        {
            // Kill(true) also ends the child processes of the dotnet host.
            _portal.Kill(true);
            _portal.Dispose();
        }

        private string Run(string password, params string[] args)
        {
            return ProgramRun.Run("", false, new[] { "-a", _address, "-u", "alice", "-p", password, "-s", "7", "--openedge-install-path", Path.Combine(_folder, "erp", "oe102a") }.Concat(args).ToArray());
        }

        [Fact]
        public void ReportIsUploadedThenUploadedAgainFromTheSavedReportWithoutAssets()
        {
            string store = Path.Combine(_folder, "store");
            string reportFile = Path.Combine(_folder, "report.json");

            string output = Run("secret", "-e", "ERP10", "-o", reportFile);

            Assert.Contains("Successfully Uploaded 1 Assets", output);
            Assert.Contains("Finished Uploading Analyser Report Version 1", output);
            JObject document = JObject.Parse(File.ReadAllText(Path.Combine(store, "7-1", "document.json")));
            Assert.Equal("ERP10", (string)document["Environment"]["Name"]);
            Assert.True(File.Exists(Path.Combine(store, "7-1", "Logs", (string)document["Other"][0]["CloudFilename"])));
            Assert.Single(Directory.GetFiles(Path.Combine(store, "7-1", "AnalyserReport")));
            Assert.True(File.Exists(reportFile));

            // Reopening the saved report uploads it again as version 2 without uploading any
            // asset, so 7-2 has no Logs folder.
            output = Run("secret", "-x", "-i", reportFile);

            Assert.DoesNotContain("Uploading 1 Assets", output);
            Assert.Contains("Finished Uploading Analyser Report Version 2", output);
            Assert.False(Directory.Exists(Path.Combine(store, "7-2", "Logs")));
        }

        [Fact]
        public void RefusedReportUpdateEndsWithAFailingExitCodeAfterTheReportIsSaved()
        {
            // The next report is 7-2, and a folder where its document goes makes the portal refuse
            // the update.
            Directory.CreateDirectory(Path.Combine(_folder, "store", "7-2", "document.json"));
            string reportFile = Path.Combine(_folder, "report.json");

            string output = Run("secret", "-e", "ERP10", "-o", reportFile);

            Assert.Contains("Failed: Response status code does not indicate success: 500", output);
            Assert.EndsWith("Exit code 1", output);
            Assert.True(File.Exists(reportFile));
        }

        [Fact]
        public void RefusedSignInEndsANonInteractiveRunBeforeTheAnalysis()
        {
            string output = Run("wrong", "-e", "ERP10");

            Assert.Contains("[Warning] Error Logging On System.Net.Http.HttpRequestException: Response status code does not indicate success: 401", output);
            Assert.DoesNotContain("Running Analyser", output);
            Assert.EndsWith("Exit code 1", output);
        }
    }
}
