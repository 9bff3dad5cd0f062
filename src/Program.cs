/*
 * Drives the command-line tool. It parses options, asks at the console for any missing
 * credentials, site ID and environment, then either loads a saved JSON report or runs a new
 * analysis. It can then upload the report and save it with its file assets beside the output file.
 * Saved assets go into a folder named after the output file plus "_Files", with one numbered
 * subfolder per asset by its place in the report. Loading reverses this by pointing each asset's
 * local path at the folder beside the input file. needsPause marks runs that prompted the user.
 */
using System;
using System.Collections.Generic;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.Core;
using System.Linq;
using Brironix.CloudFactory.ClientAPI;
using CommandLine;
using Brironix.ERPAnalyser.Startup;
using System.IO;
using Newtonsoft.Json;

namespace Brironix.ERPAnalyser.CLI
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // A leading "on-staging" word, matched case-sensitively, switches the API settings to
            // staging and is removed before parsing. With no arguments, the null-conditional gives
            // null and the test is false.
            if (args.FirstOrDefault()?.Equals("on-staging") == true)
            {
                APISettings.UseStaging = true;
                args = args.Skip(1).ToArray();
            }
            TelemetryService.TrackCliStartup();

            var result = new Parser().ParseArguments<Options>(args);
            var opts = result.Value;
            bool parsed = result.Tag == ParserResultType.Parsed;
            bool needsPause = false;

            if (!parsed)
            {
                Console.WriteLine(Options.GetUsage(result));
                return;
            }
            if (opts.OpenEdgeInstallPath != null)
                Startup.Startup.SpecifyOpenEdgeInstallPath(opts.OpenEdgeInstallPath);

            if (opts.API == null)
            {
                opts.API = DefaultApiUrl.Value;
            }

            // The colour is restored before the logger is created, so only the prompts appear in
            // cyan.
            ConsoleColor originalColour = Console.ForegroundColor;

            // Credentials are asked for only when the report will be uploaded.
            if (!opts.SkipUploadCloudReport)
            {
                Console.ForegroundColor = ConsoleColor.Cyan;

                if (string.IsNullOrEmpty(opts.Username))
                {
                    Console.WriteLine("Cloud Services Username:");
                    opts.Username = Console.ReadLine();
                }

                if (string.IsNullOrEmpty(opts.Password))
                {
                    Console.WriteLine("Cloud Services Password:");
                    string password = "";
                    ConsoleKeyInfo info;

                    // Reads keys without echoing them and prints an asterisk for each. Backspace
                    // removes the last character and erases one star, and Enter ends input without
                    // being stored. Example: a, b, Backspace, c, Enter gives "ac".
                    do
                    {
                        info = Console.ReadKey(true);

                        if (info.Key != ConsoleKey.Backspace && info.Key != ConsoleKey.Enter)
                        {
                            password += info.KeyChar.ToString();
                            Console.Write("*");
                        }
                        else if (info.Key == ConsoleKey.Backspace && password.Length > 0)
                        {
                            password = password.Substring(0, password.Length - 1);
                            Console.Write("\b \b");
                        }
                    } while (info.Key != ConsoleKey.Enter);

                    opts.Password = password;
                    Console.WriteLine();
                }
            }

            if (opts.SiteId == 0)
            {
                // Set whenever the user was prompted. It also keeps a failed login from ending the
                // run and holds the console open at the end.
                needsPause = true;

                int siteId = 0;
                // Repeats until a non-zero number is entered, because a failed parse leaves siteId
                // at 0; ends the run when the input has ended.
                while (siteId == 0)
                {
                    Console.WriteLine("Enter Brironix Site ID:");
                    string siteIdText = Console.ReadLine();
                    if (siteIdText == null) return;
                    int.TryParse(siteIdText, out siteId);
                }
                opts.SiteId = siteId;
            }

            // Relative paths are resolved against the current directory here, so the later folder
            // calculations work on full paths.
            if (opts.ExistingJsonReportFileProvided.Length > 0)
                opts.ExistingJsonReportFileProvided = Path.GetFullPath(opts.ExistingJsonReportFileProvided);

            if (opts.OutputFile.Length > 0)
                opts.OutputFile = Path.GetFullPath(opts.OutputFile);

            // A loaded report needs no environment, so the prompt appears only for a new analysis.
            if (opts.ExistingJsonReportFileProvided.Length == 0 && string.IsNullOrEmpty(opts.Environment))
            {
                needsPause = true;
                Console.WriteLine("ERP Environment Name (MfgSys803/Brironix905/ERP10 etc.):");
                opts.Environment = Console.ReadLine();
            }

            ProgressHelper.OpenEdgeTimeoutInMinutes = opts.OpenEdgeTimeout;

            Console.ForegroundColor = originalColour;
            ConsoleLogger logger = new ConsoleLogger();

            Startup.Startup.Initialise();

            // The extension check ignores case. It runs before any login, analysis or upload, so a
            // bad -o path stops the run early.
            if (opts.OutputFile.Length > 0 && !opts.OutputFile.ToUpperInvariant().EndsWith(".JSON"))
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"Invalid -o parameter ({opts.OutputFile}), please specify a path to a file with a .json extension.", null));
                return;
            }

            ReportAnalysis analysis;

            if (!opts.SkipUploadCloudReport)
            {
                ReportUploader uploader = new ReportUploader(opts, logger);

                // A failed login ends the run only when nothing was prompted. Otherwise the run
                // continues, and Upload tries to sign in again.
                if (uploader.Login())
                {
                    TelemetryService.SetAuthenticatedUserId(opts.Username);
                }
                else if (!needsPause)
                {
                    return;
                }
            }

            if (opts.ExistingJsonReportFileProvided.Length > 0)
            {
                // Reads the saved report with Json.NET, then points its file assets at the _Files
                // folder beside this input file.
                analysis = JsonConvert.DeserializeObject<ReportAnalysis>(File.ReadAllText(opts.ExistingJsonReportFileProvided));
                logger.Log("Detecting Report Files");
                CorrectParentFolderInLocalFilePathsOf(analysis, opts.ExistingJsonReportFileProvided);
            }
            else
            {
                analysis = ErpAnalyserRunner.Run(opts, logger);
            }

            // Null comes from the runner when environment selection failed, or from a JSON file
            // whose content is null.
            if (analysis == null)
            {
                return;
            }

            if (!opts.SkipUploadCloudReport)
            {
                // Upload signs in first if this client has no auth yet.
                ReportUploader uploader = new ReportUploader(opts, logger);
                uploader.Upload(analysis);
            }

            if (opts.OutputFile.Length > 0)
            {
                logger.Log($"Saving Report Files to {opts.OutputFile}_Files");
                CopyFileAssetsToFolderNextTo(opts.OutputFile, analysis);
                logger.Log($"Saving Report to {opts.OutputFile}");
                File.WriteAllText(opts.OutputFile, analysis.ToIndentedJson(new AnalyserReportContractResolver()));
                logger.Log("Finished");
            }

            // Waits for Enter so that a run which prompted does not close before its output is
            // read.
            if (needsPause)
            {
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Rebuilds each asset path as the new _Files folder plus the segments that sat between the
        /// old _Files folder and the file name, leaving out the file name. Example:
        /// C:\old\r.json_Files\3\a.txt with input D:\in\r.json becomes D:\in\r.json_Files\3.
        /// </summary>
        private static void CorrectParentFolderInLocalFilePathsOf(ReportAnalysis report, string inputFile)
        {
            var assetDirectoryName = Path.GetFileName(inputFile) + "_Files";
            var newAssetDirectory = Path.Combine(Path.GetDirectoryName(inputFile), assetDirectoryName);
            var allAssets = report.FindAllInstancesOf<FileAsset>();

            // One asset without a local path triggers detection for all assets. Detection resets
            // every asset whose numbered folder exists.
            bool localFilePathsAreBrokenAndNeedToBeDetected = allAssets.Any(asset => asset.LocalFilePath == null);
            if (localFilePathsAreBrokenAndNeedToBeDetected)
            {
                DetectLocalFilePathsBasedOnAssetOrderAndDirectoryNumbers(allAssets, newAssetDirectory);
            }

            foreach (var fileAsset in allAssets)
            {
                // A null path becomes empty, which splits into one empty segment, so the result is
                // just the new folder.
                var oldLocalPathParts = (fileAsset.LocalFilePath ?? "").Split('\\', '/');
                fileAsset.CorrectParentFolderOfLocalFilePath(Path.Combine(
                    new[] {newAssetDirectory}
                        .Concat(
                            oldLocalPathParts
                                .Reverse()
                                .Skip(1)
                                .TakeWhile(name => !name.EndsWith("_Files"))
                                .Reverse()
                        )
                        .ToArray()
                ));
            }
        }

        /// <summary>
        /// Relies on the numbering used when saving: asset i lives alone in folder i+1, unless it
        /// had no file then and has no folder. Each folder must hold exactly one file, and its
        /// recomputed hash must equal the stored one, otherwise an exception ends the run.
        /// </summary>
        private static void DetectLocalFilePathsBasedOnAssetOrderAndDirectoryNumbers(IList<FileAsset> allAssets, string newAssetDirectory)
        {
            for (int i = 0; i < allAssets.Count; i++)
            {
                var asset = allAssets[i];
                var assetFolder = Path.Combine(newAssetDirectory, (i + 1).ToString());
                if (!Directory.Exists(assetFolder)) continue;
                // Read before SetLocalFilePath so it can be compared with the value read
                // afterwards.
                var plannedHash = asset.FileHash;
                var filePath = Directory.GetFiles(assetFolder).Single();

                // The first CloudFolder segment must name a CloudFolderCategoryType member, or
                // Enum.Parse throws. The other segments are joined again with forward slashes, so
                // "A\b/c" gives category A and path "b/c".
                var category = asset.CloudFolder.Split('/', '\\')[0];
                var otherPath = string.Join("/", asset.CloudFolder.Split('/', '\\').Skip(1));
                CloudFolderCategoryType cloudFolderCategory = (CloudFolderCategoryType)Enum.Parse(typeof(CloudFolderCategoryType), category);
                asset.SetLocalFilePath(filePath, cloudFolderCategory, otherPath);

                var calculatedHash = asset.FileHash;
                if (plannedHash != calculatedHash)
                {
                    throw new InvalidDataException("Hashes do not match.");
                }
            }
        }

        /// <summary>
        /// Subfolders are numbered by the asset's place in the whole list, so skipped assets leave
        /// gaps. Loading depends on this same numbering.
        /// </summary>
        private static void CopyFileAssetsToFolderNextTo(string outputFile, ReportAnalysis report)
        {
            var localDir = Path.GetDirectoryName(outputFile);
            var assetDirectory = Path.Combine(localDir, Path.GetFileName(outputFile) + "_Files");
            Directory.CreateDirectory(assetDirectory);

            var allFileAssets = report.FindAllInstancesOf<FileAsset>();
            for (var i = 0; i < allFileAssets.Count; i++)
            {
                var asset = allFileAssets[i];
                // Assets with no local file are skipped, but they still use up their number.
                if (asset.LocalFilePath == null || !File.Exists(asset.LocalFilePath)) continue;

                string moveDirectory = Path.Combine(assetDirectory, (i+1).ToString());
                Directory.CreateDirectory(moveDirectory);

                asset.MoveLocalFileTo(moveDirectory);
            }
        }
    }
}
