using System;
using System.IO;
using System.Reflection;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Startup
{
    /// <summary>
    /// Prepares the run and selects the ERP environment to analyse. An environment named E is the
    /// folder E beside the OpenEdge installation (C:\brironix\oe102a -> C:\brironix\ERP10).
    /// </summary>
    public static class Startup
    {
        private static string _openEdgeInstallPath;

        /// <summary>
        /// Prepares the run's working folder under the system's temp folder: the log folder with
        /// the run's log file, and the backup-data folder.
        /// </summary>
        public static void Initialise()
        {
            string workingDirectory = Path.Combine(Path.GetTempPath(), "ERPAnalyser", Guid.NewGuid().ToString("N"));
            Settings.Current.LogDirectory = Directory.CreateDirectory(Path.Combine(workingDirectory, "Logs")).FullName;
            Settings.Current.BackupDataDirectory = Directory.CreateDirectory(Path.Combine(workingDirectory, "BackupData")).FullName;
            Settings.Current.LogFileWriter.FilePath = Path.Combine(Settings.Current.LogDirectory, "ERPAnalyser.log");
        }

        /// <summary>
        /// Used instead of the DLC environment variable to find the OpenEdge installation.
        /// </summary>
        public static void SpecifyOpenEdgeInstallPath(string path)
        {
            _openEdgeInstallPath = path;
        }

        public static ReportAnalysis SelectEnvironment(string name, string siteId, bool production, string docLinkConnectionString)
        {
            string openEdgePath = _openEdgeInstallPath ?? Environment.GetEnvironmentVariable("DLC");
            if (string.IsNullOrEmpty(openEdgePath) || !Directory.Exists(openEdgePath))
            {
                throw new DirectoryNotFoundException($"OpenEdge installation not found ({openEdgePath}): give --openedge-install-path or set DLC");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("No ERP environment name given");
            }
            string environmentPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(openEdgePath).TrimEnd('/', '\\')), name);
            if (!Directory.Exists(environmentPath))
            {
                throw new DirectoryNotFoundException($"ERP environment {name} not found at {environmentPath}");
            }

            Settings.Current.DocLinkConnectionString = docLinkConnectionString;
            AssemblyName analyser = typeof(Startup).Assembly.GetName();
            return new ReportAnalysis
            {
                Status = ReportStatus.New,
                Environment = new ERPEnvironment { Name = name, SiteId = siteId, Production = production, Path = environmentPath },
                AnalysisDate = DateTime.Now,
                ERPAnalyserBuildDate = File.GetLastWriteTime(typeof(Startup).Assembly.Location),
                ERPAnalyserType = analyser.Name,
                ERPAnalyserVersion = analyser.Version.ToString()
            };
        }
    }
}
