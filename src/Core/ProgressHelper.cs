namespace Brironix.ERPAnalyser.Core
{
    public static class ProgressHelper
    {
        /// <summary>
        /// How long an OpenEdge ABL script run by a probe may take.
        /// </summary>
        public static int OpenEdgeTimeoutInMinutes { get; set; }
    }
}
