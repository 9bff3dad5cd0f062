/*
 * Declares the command-line flags that the CommandLine library parses into an Options instance,
 * with one property per flag. Defaults are given for verbosity, the output and input files, the
 * timeout and the skip and disable switches. After parsing, Program prompts for a missing
 * username, password, site ID and environment, and turns the file options into full paths.
 * GetUsage builds the help and parse-error text that is printed when parsing fails.
 */
using CommandLine;
using CommandLine.Text;

namespace Brironix.ERPAnalyser.CLI
{
    public class Options
    {
        [Option('e', "environment", HelpText = "Brironix ERP Environment Name MfgSys803/Brironix905/ERP10 Etc.")]
        public string Environment { get; set; }

        /// <summary>
        /// Stays 0 when the flag is not given, and Program then prompts for a value.
        /// </summary>
        [Option('s', "siteid", HelpText = "Brironix Site ID")]
        public int SiteId { get; set; }

        /// <summary>
        /// A bool option is a switch: giving -v sets it to true, and leaving it out uses the
        /// default, which is also true.
        /// </summary>
        [Option('v', "verbose", Default = true, HelpText = "Verbose Logging")]
        public bool Verbose { get; set; }

        /// <summary>
        /// The default is empty rather than null, so Program can test Length directly. An empty
        /// value means no local copy is saved.
        /// </summary>
        [Option('o', "outputFile", Default = "", HelpText = "JSON file to create/overwrite when saving a report locally")]
        public string OutputFile { get; set; }

        [Option('a', "api", HelpText = "API Base Address, defaults if not specified")]
        public string API { get; set; }

        [Option("openedge-install-path", HelpText = "Path to the OpenEdge installation to use (e.g. C:\\brironix\\oe102a). May be required to distinguish between environments when there are multiple OpenEdge installations.")]
        public string OpenEdgeInstallPath { get; set; }

        /// <summary>
        /// Program copies this into ProgressHelper.OpenEdgeTimeoutInMinutes before initialisation.
        /// </summary>
        [Option("openedge-timeout", Default = 60, HelpText = "Timeout for OpenEdge ABL scripts (in minutes)")]
        public int OpenEdgeTimeout { get; set; }

        [Option('u', "username", HelpText = "Cloud Services Username")]
        public string Username { get; set; }

        [Option('p', "password", HelpText = "Cloud Services Password")]
        public string Password { get; set; }

        [Option('c', "skipCloudReport", Default = false, HelpText = "Skip signing in to the Cloud Portal and uploading the report")]
        public bool SkipUploadCloudReport { get; set; }

        /// <summary>
        /// When this is set, the saved report is loaded instead of running an analysis, and no
        /// environment is asked for.
        /// </summary>
        [Option('i', "inputFile", Default = "", HelpText = "JSON file to use when uploading an existing report")]
        public string ExistingJsonReportFileProvided { get; set; }

        [Option('x', "disableAssetUpload", Default = false, HelpText = "Disables the analyser from uploading assets such as customisations and reports")]
        public bool DisableAssetUpload { get; set; }

        [Option('l', "production", Default = false, HelpText = "Production Environment is flagged against the Report")]
        public bool productionEnvironment { get; set; }

        [Option("doclink-connection-string", HelpText = "Database connection string for DocLink analysis.")]
        public string DocLinkConnectionString { get; set; }

        public static string GetUsage(ParserResult<Options> opts)
        {
            // Passes the parse errors to the default error handler. The e => e lambda leaves the
            // usage examples unchanged, and false is AutoBuild's verbsIndex flag.
            return HelpText.AutoBuild(opts, (current) => HelpText.DefaultParsingErrorsHandler(opts, current), e => e, false);
        }
    }
}
