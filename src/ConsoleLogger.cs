/*
 * Logs each entry by sending any attached exception to telemetry, printing a timestamped severity
 * line to the console, then adding the entry to the current settings' log file writer.
 */
using System;
using Brironix.ERPAnalyser.Core;

namespace Brironix.ERPAnalyser.CLI
{
    public class ConsoleLogger : ILogger
    {
        public void Log(LogEntry entry)
        {
            if (entry.Exception != null)
            {
                TelemetryService.TrackHandledException(entry.Exception);
            }
            Console.WriteLine($"[{entry.TimeStamp:yyyy-MM-dd HH:mm:ss}] [{entry.Severity}] {entry.Message}");
            Settings.Current.LogFileWriter.Add(entry);
        }
    }
}
