// Stand-in for the maker's cloud client library, which no registry serves: the report record that
// the portal keeps.
using System;
using System.Collections.Generic;
using Brironix.ERPAnalyser.Schema;
using Newtonsoft.Json;

namespace Brironix.CloudFactory.ClientAPI
{
    public class AnalyserReportV10Document
    {
        public string Id { get; set; }
        public int Version { get; set; }
        public int Status { get; set; }
        public ERPEnvironment Environment { get; set; }
        public List<string> Companies { get; set; }
        public List<FileAsset> Custom { get; set; }
        public List<string> Licenses { get; set; }
        public List<FileAsset> Other { get; set; }
        public DateTime AnalysisDate { get; set; }
        public DateTime ERPAnalyserBuildDate { get; set; }
        public string ERPAnalyserType { get; set; }
        public string ERPAnalyserVersion { get; set; }

        public string ToStringIndented()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
