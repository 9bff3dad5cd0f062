namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>
    /// The ERP environment that was analysed, as selected by Startup.SelectEnvironment.
    /// </summary>
    public class ERPEnvironment
    {
        public string Name { get; set; }
        public string SiteId { get; set; }
        public bool Production { get; set; }
        public string Path { get; set; }
    }
}
