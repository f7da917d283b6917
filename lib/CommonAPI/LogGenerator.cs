/*
 * Appends timestamped lines to a log file beside the executable; a static lock serializes writes
 * across all instances and threads.
 */
namespace CommonAPI;

/// <summary>
/// Appends timestamped lines to a log file beside the executable.
/// </summary>
public class LogGenerator
{
    private static readonly object sync = new();

    public LogGenerator(string fileName = "Office365Backup.log")
    {
        FilePath = Path.Combine(AppContext.BaseDirectory, fileName);
    }

    public string FilePath { get; }

    public void WriteLog(string message)
    {
        lock (sync)
        {
            File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
        }
    }

    public void WriteLog(string message, int line, string method)
    {
        // Prefixes the message with method and line, e.g. [Run:42] Started, then goes through the
        // locked overload.
        WriteLog($"[{method}:{line}] {message}");
    }
}
