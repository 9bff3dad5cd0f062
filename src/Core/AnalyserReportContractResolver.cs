using Newtonsoft.Json.Serialization;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// Resolves how a report is written to JSON: every public property, as Program reads it back.
    /// </summary>
    public class AnalyserReportContractResolver : DefaultContractResolver
    {
    }
}
