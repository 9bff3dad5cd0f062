/*
 * One log record: a severity, a message and an optional exception, stamped with the local time
 * when the entry is constructed rather than when it is written out.
 */
using System;

namespace Brironix.ERPAnalyser.Core
{
    public enum LoggingEventType
    {
        Information,
        Warning,
        Error
    }

    public class LogEntry
    {
        public LogEntry(LoggingEventType severity, string message, Exception exception)
        {
            TimeStamp = DateTime.Now;
            Severity = severity;
            Message = message;
            Exception = exception;
        }

        public DateTime TimeStamp { get; }
        public LoggingEventType Severity { get; }
        public string Message { get; }
        public Exception Exception { get; }
    }
}
