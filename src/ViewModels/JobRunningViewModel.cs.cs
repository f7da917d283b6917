namespace Solrevo.Office365Backup.ViewModels;

/// <summary>
/// A step is shown as completed, running, or pending when both flags are false, with an empty icon.
/// </summary>
public sealed record JobStatusStep(
    string Title,
    string State,
    string Icon,
    bool IsCompleted,
    bool IsRunning);


/// <summary>
/// Time is preformatted text, so entries are shown in list order rather than sorted by time.
/// </summary>
public sealed record JobLogItem(
    string Time,
    string Message);
