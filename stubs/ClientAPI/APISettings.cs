// Stand-in for the maker's cloud client library, which no registry serves: the settings that pick
// the portal's address. Neither address is reachable from here; give -a to reach a portal.
namespace Brironix.CloudFactory.ClientAPI
{
    public static class APISettings
    {
        public static bool UseStaging { get; set; }
    }

    public static class DefaultApiUrl
    {
        public static string Value
        {
            get { return APISettings.UseStaging ? "https://staging.cloud.brironix.invalid/" : "https://cloud.brironix.invalid/"; }
        }
    }
}
