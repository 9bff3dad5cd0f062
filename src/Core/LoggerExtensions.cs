/*
 * Shorthands that build a LogEntry and pass it to any ILogger; a bare message is logged as
 * Information, and a bare exception as Error.
 */
using System;

namespace Brironix.ERPAnalyser.Core
{
    public static class LoggerExtensions
    {
        public static void Log(this ILogger logger, string message)
        {
            logger.Log(new LogEntry(LoggingEventType.Information, message, null));
        }

        public static void Log(this ILogger logger, Exception exception)
        {
            // The exception must not be null, because its ToString text is taken as the message
            // before the entry is built.
            logger.Log(new LogEntry(LoggingEventType.Error, exception.ToString(), exception));
        }

        public static void LogInformation(this ILogger logger, string message, Exception exception)
        {
            logger.Log(new LogEntry(LoggingEventType.Information, message, exception));
        }

        public static void LogWarning(this ILogger logger, string message, Exception exception)
        {
            logger.Log(new LogEntry(LoggingEventType.Warning, message, exception));
        }
    }
}
