/*
 * Sends an analysis to the cloud service through one AnalysisReportClient built from the options.
 * It signs in, creates a report document, uploads file assets unless that is disabled, then copies
 * the analysis fields onto the document, uploads it as a JSON file and updates it. Each uploaded
 * asset gets the cloud file name that comes back. A failed login or a failed final update sets the
 * process exit code to 1. A failed JSON file upload or asset upload is only logged.
 */
using System;
using Brironix.ERPAnalyser.Schema;
using System.IO;
using Brironix.ERPAnalyser.Core;
using Brironix.CloudFactory.ClientAPI;
using System.Threading;
using System.Threading.Tasks;

namespace Brironix.ERPAnalyser.CLI
{
    public class ReportUploader
    {
        private ILogger _logger;
        private readonly bool _uploadAssets;
        /// <summary>
        /// Created once per uploader. Upload checks its auth value to tell whether a login has
        /// already succeeded.
        /// </summary>
        private readonly AnalysisReportClient _reportClient;

        public ReportUploader(Options opts, ILogger logger)
        {
            _reportClient = new AnalysisReportClient(opts.API, opts.SiteId, opts.Username, opts.Password);
            _uploadAssets = !opts.DisableAssetUpload;
            _logger = logger;
        }

        /// <summary>
        /// Returns false instead of throwing, so the caller decides whether a failed sign-in is
        /// fatal; the run's exit code is then 1 either way.
        /// </summary>
        public bool Login()
        {
            bool validLogin = false;
            _logger.Log("Logging into Cloud Portal");

            try
            {
                _reportClient.Login();
                // A login counts as valid only when the client holds an auth value afterwards,
                // even if no exception was thrown.
                validLogin = _reportClient.auth != null;
            }
            catch(Exception ex)
            {
                _logger.LogWarning($"Error Logging On {ex}", ex);
            }
            if (!validLogin) Environment.ExitCode = 1;

            return validLogin;
        }

        public void Upload(ReportAnalysis report)
        {
            // Signs in first if this client has not yet done so. A failed login skips the whole
            // upload.
            if (_reportClient.auth == null && !Login()) return;

            _logger.Log("Preparing to Upload Report");
            _logger.Log("Creating New Report");

            // This is outside any try block, so a failure creating the report reaches the caller.
            AnalyserReportV10Document newReport = _reportClient.CreateReport();

            _logger.Log($"New ReportID {newReport.Id} Version {newReport.Version}");

            if (_uploadAssets)
            {
                UploadFileAssets(report, newReport.Id);
            }

            UpdateReport(newReport, report);
        }

        public void UpdateReport(AnalyserReportV10Document newReport, ReportAnalysis report)
        {
            _logger.Log("Uploading Analyser Report");

            // The status is stored as its integer value.
            newReport.Status = (int)report.Status;
            newReport.Environment = report.Environment;
            newReport.Companies = report.Companies;
            newReport.Custom = report.Custom;
            newReport.Licenses = report.Licenses;
            newReport.Other = report.Other;
            // If AnalysisDate is null, .Value throws InvalidOperationException here, before the
            // try block.
            newReport.AnalysisDate = report.AnalysisDate.Value;
            newReport.ERPAnalyserBuildDate = report.ERPAnalyserBuildDate;
            newReport.ERPAnalyserType = report.ERPAnalyserType;
            newReport.ERPAnalyserVersion = report.ERPAnalyserVersion;

            try
            {
                // The inner catch stops a failed file write or file upload from preventing the
                // document update below. Only an UpdateReport failure reaches the outer catch and
                // sets the exit code.
                try
                {
                    // Any earlier Report.json in the backup data directory is overwritten.
                    var reportPath = Path.Combine(Settings.Current.BackupDataDirectory, "Report.json");
                    File.WriteAllText(reportPath, newReport.ToStringIndented());
                    _reportClient.UploadFile(reportPath, "AnalyserReport", newReport.Id);
                }
                catch (Exception e)
                {
                    _logger.LogWarning($"Error during report upload: {e.Message}", e);
                }

                _reportClient.UpdateReport(newReport);
                _logger.Log($"Finished Uploading Analyser Report Version {newReport.Version}");
            }
            catch (Exception ex)
            {
                _logger.Log($"Failed: {ex.Message}");
                _logger.Log(ex);
                Environment.ExitCode = 1;
            }
        }

        public void UploadFileAssets(ReportAnalysis report, string documentId)
        {
            var allFileAssets = report.FindAllInstancesOf<FileAsset>();
            var complete = 0;
            var numberOfFileAssetsToUpload = allFileAssets.Count;

            _logger.Log($"Uploading {numberOfFileAssetsToUpload} Assets");

            // At most two uploads run at once. The shared count is raised atomically, and progress
            // is logged after every tenth success.
            Parallel.ForEach(allFileAssets, new ParallelOptions { MaxDegreeOfParallelism = 2 }, file =>
            {
                try {
                    file.CloudFilename = _reportClient.UploadFile(file.LocalFilePath, file.CloudFolder, documentId);
                    int uploaded = Interlocked.Increment(ref complete);
                    if (uploaded % 10 == 0)
                    {
                        _logger.Log($"...Uploaded {uploaded} Assets");
                    }
                }
                catch (Exception ex) {
                    // Unwraps an AggregateException to its inner exception only when the type
                    // matches exactly, so the log shows the underlying failure.
                    if (ex.GetType() == typeof(AggregateException) && ex.InnerException != null) {
                        ex.InnerException.PreserveStackTrace();
                        ex = ex.InnerException;
                    }
                    // A failed asset keeps its earlier CloudFilename and is not counted.
                    _logger.LogInformation($"Error uploading {file.LocalFilePath} : Error {ex.Message}", ex);
                }
            });

            // Counts only successful uploads, so this can be lower than the number announced
            // above.
            _logger.Log($"Successfully Uploaded {complete} Assets");
        }
    }
}
