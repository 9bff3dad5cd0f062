/*
 * End-to-end tests that run the command-line program through ProgramRun and check the saved JSON
 * report and the printed output. Analyse points the program at an OpenEdge folder under the test's
 * folder, so ERP10 is looked up beside it, as Startup.SelectEnvironment does. Later tests edit or
 * move a saved report and reopen it with -i to check how its files are found again.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    public class AnalysisTests
    {
        public static string Analyse(string folder, string outputFile, bool withPlugins = false)
        {
            // Every analysis uses this argument set, site 7 included; the tests read the site back
            // as the string "7" and Production as true.
            return ProgramRun.Run("", withPlugins, "-c", "-e", "ERP10", "-s", "7", "-l", "--openedge-install-path", Path.Combine(folder, "erp", "oe102a"), "-o", outputFile);
        }

        [Fact]
        public void AnalysisIsSavedWithItsLogFile()
        {
            string folder = ProgramRun.NewFolder();
            string reportFile = Path.Combine(folder, "a", "report.json");

            string output = Analyse(folder, reportFile);

            JObject report = JObject.Parse(File.ReadAllText(reportFile));
            Assert.Equal("ERP10", (string)report["Environment"]["Name"]);
            Assert.Equal("7", (string)report["Environment"]["SiteId"]);
            Assert.True((bool)report["Environment"]["Production"]);
            Assert.NotNull((DateTime?)report["AnalysisDate"]);
            Assert.Equal("1.0.0.0", (string)report["ERPAnalyserVersion"]);
            // The log asset points into a folder named after the report file plus _Files, in
            // subfolder 1; for example, a/report.json gives a/report.json_Files/1/ERPAnalyser.log.
            string logFile = (string)report["Other"][0]["LocalFilePath"];
            Assert.Equal(Path.Combine(reportFile + "_Files", "1", "ERPAnalyser.log"), logFile);
            // The file holds the queued entries in LogFileWriter's format, so an Information entry
            // reads as "[Information] Probes Finished".
            Assert.Contains("[Information] Probes Finished", File.ReadAllText(logFile));
            // When withPlugins is false, the output must not mention post-processors at all.
            Assert.DoesNotContain("Post Processors", output);
        }

        [Fact]
        public void ProbesAndPostProcessorsBesideTheProgramAreRunAndTheirFailuresLogged()
        {
            string folder = ProgramRun.NewFolder();
            string reportFile = Path.Combine(folder, "report.json");

            string output = Analyse(folder, reportFile, true);

            // The throwing probe is still listed, and its failure is printed with its name and
            // exception while the other plug-ins carry on.
            Assert.Contains("\t Throwing probe", output);
            Assert.Contains("Error Occured [Throwing probe, System.InvalidOperationException: probe failed", output);
            Assert.Contains("Post Processors Finished", output);
            JObject report = JObject.Parse(File.ReadAllText(reportFile));
            // These entries are expected only in the run with plug-ins, which shows the plug-ins
            // ran despite the throwing probe.
            Assert.Equal("ERP10 company", (string)report["Companies"][0]);
            Assert.Equal("1 companies", (string)report["Licenses"][0]);
        }

        [Fact]
        public void SavedReportMovedWithItsFilesIsReopened()
        {
            string folder = ProgramRun.NewFolder();
            Analyse(folder, Path.Combine(folder, "a", "report.json"));
            // Moving the folder leaves the stored LocalFilePath pointing at the old place, so
            // reopening must find the log relative to the report's new location.
            Directory.Move(Path.Combine(folder, "a"), Path.Combine(folder, "c"));
            string copyFile = Path.Combine(folder, "b", "copy.json");

            // The reopened report is saved as a copy with its own _Files folder, and the log file
            // must actually exist there.
            string output = ProgramRun.Run("-i", Path.Combine(folder, "c", "report.json"), "-c", "-s", "7", "-o", copyFile);

            Assert.Contains("Detecting Report Files", output);
            string logFile = (string)JObject.Parse(File.ReadAllText(copyFile))["Other"][0]["LocalFilePath"];
            Assert.Equal(Path.Combine(copyFile + "_Files", "1", "ERPAnalyser.log"), logFile);
            Assert.True(File.Exists(logFile));
        }

        [Fact]
        public void AssetsWithoutLocalPathsAreFoundByFolderNumberAndCheckedByHash()
        {
            string folder = ProgramRun.NewFolder();
            string reportFile = Path.Combine(folder, "report.json");
            Analyse(folder, reportFile);
            JObject report = JObject.Parse(File.ReadAllText(reportFile));
            // With its path cleared, the asset can only be matched by its folder number under the
            // report's _Files folder.
            report["Other"][0]["LocalFilePath"] = null;
            // An asset that had no file when the report was saved has no folder 2.
            ((JArray)report["Other"]).Add(new JObject { ["CloudFolder"] = "Logs" });
            File.WriteAllText(reportFile, report.ToString());
            string copyFile = Path.Combine(folder, "copy.json");

            ProgramRun.Run("-i", reportFile, "-c", "-s", "7", "-o", copyFile);
            // Folder 1 was still found for the asset whose path was cleared.
            Assert.True(File.Exists(Path.Combine(copyFile + "_Files", "1", "ERPAnalyser.log")));

            // Appending text makes the copied log's content differ from the stored FileHash, the
            // SHA-256 of the original content, so reopening the edited report must report a
            // mismatch.
            File.AppendAllText(Path.Combine(copyFile + "_Files", "1", "ERPAnalyser.log"), "changed");
            File.WriteAllText(copyFile, report.ToString());
            Assert.Contains("Hashes do not match.", ProgramRun.Run("-i", copyFile, "-c", "-s", "7"));
        }

        [Fact]
        public void SelectEnvironmentThrowsWhenTheEnvironmentOrOpenEdgeIsNotFound()
        {
            string folder = ProgramRun.NewFolder();
            // The path is kept in a static field, so it stays in force for every later
            // SelectEnvironment call in this process.
            Startup.Startup.SpecifyOpenEdgeInstallPath(Path.Combine(folder, "erp", "oe102a"));

            // The environment is looked up only after the OpenEdge and name checks pass, so
            // NoSuchEnv reaches the environment error, while an empty name throws
            // ArgumentException before any lookup.
            Assert.Contains("ERP environment NoSuchEnv not found", Assert.Throws<DirectoryNotFoundException>(() => Startup.Startup.SelectEnvironment("NoSuchEnv", "7", false, null)).Message);
            Assert.Throws<ArgumentException>(() => Startup.Startup.SelectEnvironment("", "7", false, null));
            // oe91 is expected not to exist, so the OpenEdge check fails first, whatever
            // environment name is given.
            Startup.Startup.SpecifyOpenEdgeInstallPath(Path.Combine(folder, "erp", "oe91"));
            Assert.Contains("OpenEdge installation not found", Assert.Throws<DirectoryNotFoundException>(() => Startup.Startup.SelectEnvironment("ERP10", "7", false, null)).Message);
        }
    }
}
