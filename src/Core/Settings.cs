namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// The run's shared settings; Startup.Initialise fills in the folders.
    /// </summary>
    public class Settings
    {
        public static Settings Current { get; } = new Settings();

        public LogFileWriter LogFileWriter { get; } = new LogFileWriter();

        public string LogDirectory { get; set; }

        public string BackupDataDirectory { get; set; }

        /// <summary>
        /// Kept here for the probes and never in the report, because it holds credentials.
        /// </summary>
        public string DocLinkConnectionString { get; set; }
    }
}
