/*
 * Builds the read-only summary shown on the review step of backup job creation from a
 * CreateBackupJobDraft. The view model keeps a reference to the draft, and Refresh copies the
 * draft's current values into label/value rows and titled icon tiles. Refresh must be called again
 * after the draft changes, because nothing here watches the draft. Each collection is refilled in
 * place, so bindings to the same instances stay valid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.ViewModels;

public sealed class ReviewCreateStepViewModel : ViewModelBase
{
    public CreateBackupJobDraft draft;
    public ReviewCreateStepViewModel(CreateBackupJobDraft draft)
    {
        this.draft = draft;
        // The constructor sets the field directly, without a notification. Refresh then sets it
        // again through the property.
        backupDestinationPath = draft.BackupDestinationPath;
        Refresh();
    }

    private string backupDestinationPath;
    public string BackupDestinationPath
    {
        get => backupDestinationPath;
        private set
        {
            backupDestinationPath = value;
            OnPropertyChanged(nameof(BackupDestinationPath));
        }
    }

    public ObservableCollection<ReviewDetailRow> JobDetails { get; } = new();
    public ObservableCollection<ReviewSummaryTile> DataTiles { get; } = new();
    public ObservableCollection<string> SamplePaths { get; } = new();
    public ObservableCollection<ReviewDetailRow> BackupOptions { get; } = new();
    public ObservableCollection<ReviewSummaryTile> StorageTiles { get; } = new();

    /// <summary>
    /// A fixed list that Refresh never changes.
    /// </summary>
    public ObservableCollection<string> FolderOptions { get; } = new()
    {
        "Create job folder automatically",
        "Include timestamp in backup folder",
        "Validate free space before job starts"
    };
    public void Refresh()
    {
        Replace(
            JobDetails,
            [
                new ReviewDetailRow("Job Name:", draft.JobName),
                new ReviewDetailRow("Account:", draft.AccountName)
            ]
        );

        Replace(
            DataTiles,
            [
                new ReviewSummaryTile("Sources:", draft.SelectedDataSummary, "\uE8A5"),
                new ReviewSummaryTile("Selected Users / Sites:", draft.SelectedUsersOrSites, "\uE716"),
                new ReviewSummaryTile("Selected Folders:", draft.SelectedFolderCount, "\uE8B7")
            ]
        );

        // draft.SelectedPaths must not be null, because Replace enumerates it.
        Replace(SamplePaths, draft.SelectedPaths);

        Replace(
            BackupOptions,
            [
                new ReviewDetailRow("Schedule:", draft.Schedule),
                new ReviewDetailRow("Active Days:", draft.ActiveDays),
                new ReviewDetailRow("Start Date:", draft.StartDate),
                new ReviewDetailRow("End Date:", draft.EndDate)
            ]
        );

        Replace(
            StorageTiles,
            [
                new ReviewSummaryTile("Available Space", draft.AvailableSpace, "\uE9D2"),
                new ReviewSummaryTile("Estimated Backup Size", draft.EstimatedBackupSize, "\uE9D9"),
                new ReviewSummaryTile("Storage Type", draft.StorageType, "\uEDA2")
            ]
        );

        BackupDestinationPath = draft.BackupDestinationPath;
    }

    /// <summary>
    /// Clear raises one reset and each Add raises an add, so bound lists redraw without the
    /// collection being swapped.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }
}

/// <summary>
/// Records compare by value, so two rows with the same label and value are equal.
/// </summary>
public sealed record ReviewDetailRow(string Label, string Value);

public sealed record ReviewSummaryTile(string Title, string Value, string Icon);

public sealed record SelectionSummaryRow(string Label, string Value, string Icon);
