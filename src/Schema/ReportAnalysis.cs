using System;
using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
    public enum ReportStatus
    {
        New
    }

    /// <summary>
    /// The report of one analysis: what the probes found in the environment, and the analyser that
    /// made it.
    /// </summary>
    public class ReportAnalysis
    {
        public ReportStatus Status { get; set; }
        public ERPEnvironment Environment { get; set; }
        public List<string> Companies { get; set; } = new List<string>();
        public List<FileAsset> Custom { get; set; } = new List<FileAsset>();
        public List<string> Licenses { get; set; } = new List<string>();
        public List<FileAsset> Other { get; set; } = new List<FileAsset>();
        public DateTime? AnalysisDate { get; set; }
        public DateTime ERPAnalyserBuildDate { get; set; }
        public string ERPAnalyserType { get; set; }
        public string ERPAnalyserVersion { get; set; }
    }
}
