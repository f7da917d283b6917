namespace Solrevo.Office365Backup.Models;

/// <summary>
/// Where the backend program that the scheduled tasks start is expected: beside the executable.
/// </summary>
public static class PathHelper
{
    public static string GetBackendExePath() => Path.Combine(AppContext.BaseDirectory, "Office365Backup.Backend.exe");
}
