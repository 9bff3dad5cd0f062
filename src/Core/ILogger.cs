/*
 * The single sink through which every log entry of the run is passed.
 */
namespace Brironix.ERPAnalyser.Core
{
    public interface ILogger
    {
        void Log(LogEntry entry);
    }
}
