// Stand-in for the telemetry service, which can't be reached from here: each call is only
// recorded with System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Brironix.ERPAnalyser.CLI
{
    public static class TelemetryService
    {
        public static void TrackCliStartup()
        {
            Trace.WriteLine("Telemetry: CLI startup");
        }

        public static void TrackHandledException(Exception exception)
        {
            Trace.WriteLine($"Telemetry: handled {exception.GetType().Name}: {exception.Message}");
        }

        public static void SetAuthenticatedUserId(string userId)
        {
            Trace.WriteLine($"Telemetry: authenticated user {userId}");
        }
    }
}
