/*
 * Holds the editable settings of a backup job being created, each preset to a starting value, and
 * makes independent copies through Clone. Several settings are kept twice, as display text and as
 * an enum or list: BackupType with BackupMode, BackupMethod with MethodType, Schedule with
 * SchedulePattern, and OutputFormat with OutputFormats. Nothing here keeps each pair in step, so
 * code that changes one half must also set the other.
 */
using System.Collections.ObjectModel;

namespace Solrevo.Office365Backup.Models;

public sealed class CreateBackupJobDraft
{
    public string JobName { get; set; } = "Finance Department Backup";

    public string Description { get; set; } = "Backup Finance mailbox, OneDrive, and SharePoint data.";

    public string AccountName { get; set; } = "contoso.onmicrosoft.com";

    public string BackupSource { get; set; } = "Microsoft 365";

    public BackupMode BackupMode { get; set; } = BackupMode.Selective;

    public string BackupType { get; set; } = "Selective";

    public string SelectedDataSummary { get; set; } = "Mailbox, OneDrive";

    public string SelectedUsersOrSites { get; set; } = string.Empty;

    public string SelectedFolderCount { get; set; } = "6 items";

    /// <summary>
    /// Get-only and empty at first; callers change its contents rather than replace it, and
    /// listeners see each Add or Remove through the collection's change notifications.
    /// </summary>
    public ObservableCollection<string> SelectedPaths { get; } = new();

    public string BackupMethod { get; set; } = "Incremental";

    public BackupMethodType MethodType { get; set; } = BackupMethodType.Incremental;

    /// <summary>
    /// Has no initializer, so a new draft starts at the enum's zero value, unlike the other preset
    /// settings.
    /// </summary>
    public BackupSourceType SourceType { get; set; }

    public SchedulePatternType SchedulePattern { get; set; } = SchedulePatternType.Weekly;

    public string Schedule { get; set; } = "Continuous / Weekly";

    public string RunWindow { get; set; } = "1:00 PM - 5:00 PM";

    public string ActiveDays { get; set; } = "Mon, Tue, Wed, Thu, Fri";

    public string StartDate { get; set; } = "26 May 2026";

    public string EndDate { get; set; } = "No end date";

    public string OutputFormat { get; set; } = "PST + Original Files";

    /// <summary>
    /// Starts with the two formats that the OutputFormat text describes, and every object Clone
    /// creates is filled with this preset too.
    /// </summary>
    public ObservableCollection<OutputFormatType> OutputFormats { get; } = new()
    {
        OutputFormatType.Pst,
        OutputFormatType.OriginalFiles
    };

    public string BackupDestinationPath { get; set; } = @"D:\Office365Backup\Finance Department Backup\";

    public string AvailableSpace { get; set; } = "256 GB";

    public string EstimatedBackupSize { get; set; } = "18.4 GB";

    public string StorageType { get; set; } = "Local Drive";

    public CreateBackupJobDraft Clone()
    {
        var clone = new CreateBackupJobDraft
        {
            JobName = JobName,
            Description = Description,
            AccountName = AccountName,
            BackupSource = BackupSource,
            SourceType = SourceType,
            BackupMode = BackupMode,
            BackupType = BackupType,
            SelectedDataSummary = SelectedDataSummary,
            SelectedUsersOrSites = SelectedUsersOrSites,
            SelectedFolderCount = SelectedFolderCount,
            BackupMethod = BackupMethod,
            MethodType = MethodType,
            SchedulePattern = SchedulePattern,
            Schedule = Schedule,
            RunWindow = RunWindow,
            ActiveDays = ActiveDays,
            StartDate = StartDate,
            EndDate = EndDate,
            OutputFormat = OutputFormat,
            BackupDestinationPath = BackupDestinationPath,
            AvailableSpace = AvailableSpace,
            EstimatedBackupSize = EstimatedBackupSize,
            StorageType = StorageType
        };

        // The copy gets its own list with the same paths in the same order, so later edits to
        // either draft's paths do not reach the other.
        clone.SelectedPaths.Clear();
        foreach (var path in SelectedPaths)
        {
            clone.SelectedPaths.Add(path);
        }

        // Clearing matters here because the new object already holds the two preset formats. For a
        // source holding only Pst, skipping this step would leave Pst, OriginalFiles, Pst in the
        // copy.
        clone.OutputFormats.Clear();
        foreach (var format in OutputFormats)
        {
            clone.OutputFormats.Add(format);
        }

        return clone;
    }
}
