using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// Queues every entry of the run; the queue is written to the log file only when the log files
    /// are attached to the report, so the attached file does not change afterwards.
    /// </summary>
    public class LogFileWriter
    {
        private readonly ConcurrentQueue<LogEntry> _entries = new ConcurrentQueue<LogEntry>();

        public string FilePath { get; set; }

        public void Add(LogEntry entry)
        {
            _entries.Enqueue(entry);
        }

        public void WriteQueuedEntries()
        {
            var lines = new List<string>();
            while (_entries.TryDequeue(out LogEntry entry))
            {
                lines.Add($"[{entry.TimeStamp:yyyy-MM-dd HH:mm:ss}] [{entry.Severity}] {entry.Message}");
            }
            File.AppendAllLines(FilePath, lines);
        }
    }
}
