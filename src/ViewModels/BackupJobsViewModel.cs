/*
 * Holds the state behind the backup jobs screen: a row of summary counters, a list of jobs and a
 * flag for the delete confirmation, all seeded with fixed sample values in the constructor. The
 * navigation commands run the actions the caller supplies, and the three delete commands only
 * toggle the confirmation flag. AddCreatedJob puts a new job at the top of the list and then
 * refreshes the first counter and the empty-list flag so bound views update. Colors come from
 * frozen brushes built from hex strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.ViewModels
{
    public sealed class BackupJobsViewModel : ViewModelBase
    {
        private bool isDeleteConfirmationVisible;

        /// <summary>
        /// These brushes are shared by every instance, and Brush freezes them, so one brush object
        /// can back many bindings.
        /// </summary>
        private static readonly SolidColorBrush Blue = Brush("#1F66D1");
        private static readonly SolidColorBrush Green = Brush("#16813A");
        private static readonly SolidColorBrush Red = Brush("#DC2626");
        private static readonly SolidColorBrush Orange = Brush("#D97706");
        private static readonly SolidColorBrush TextMuted = Brush("#596274");
        private static readonly SolidColorBrush Teal = Brush("#008C99");

        /// <summary>
        /// Each navigation action is wrapped unchanged, so the caller decides which screen each
        /// command shows.
        /// </summary>
        public BackupJobsViewModel(
            Action showDashboard,
            Action showCreateBackupJob,
            Action showBackupJobs,
            Action showJobRunning,
            Action showReportsLogs)
        {
            DashboardCommand = new RelayCommand(showDashboard);
            CreateBackupJobCommand = new RelayCommand(showCreateBackupJob);
            BackupJobsCommand = new RelayCommand(showBackupJobs);
            ShowJobRunningCommand = new RelayCommand(showJobRunning);
            ShowDeleteConfirmationCommand = new RelayCommand(() => IsDeleteConfirmationVisible = true);
            CancelDeleteCommand = new RelayCommand(() => IsDeleteConfirmationVisible = false);
            DeleteJobCommand = new RelayCommand(() => IsDeleteConfirmationVisible = false);

            // AddCreatedJob rewrites only the first counter; the others keep these seeded values.
            Stats = new ObservableCollection<BackupJobStat>
            {
                new("Total Jobs", "5", "\uE821", Blue, Brush("#EAF2FF")),
                new("Running", "1", "\uE768", Green, Brush("#E8F7EC")),
                new("Failed", "1", "\uE7BA", Red, Brush("#FDECEC")),
                new("Completed", "1", "\uE73E", Green, Brush("#E8F7EC")),
                new("Not Started", "1", "\uE823", TextMuted, Brush("#F3F4F6"))
            };

            Jobs = new ObservableCollection<BackupJobListItem>
            {
                new("Finance Mailbox Backup", "Mailbox", "Selective", "Incremental", @"D:\Backup\", "Today, 10:30 AM", "Completed", "\uE715", Blue, Brush("#E7F6EC"), Green),
                new("Sales OneDrive Backup", "OneDrive", "Complete", "Full", @"D:\Backup\Sales\", "Today, 09:15 AM", "Running", "\uE753", Blue, Brush("#EAF2FF"), Blue, true),
                new("HR SharePoint Backup", "SharePoint", "Selective", "Incremental", @"E:\O365Backup\HR\", "Yesterday", "Failed", "S", Teal, Brush("#FDECEC"), Red),
                new("Executive Backup", "Mailbox + OneDrive", "Complete", "Full", @"D:\ExecBackup\", "24 May 2026", "Paused", "\uE715", Blue, Brush("#FFF4D6"), Orange),
                new("Legal Archive Backup", "Mailbox", "Complete", "Full", @"F:\Legal\", "Not started", "Not Started", "\uE715", Blue, Brush("#F3F4F6"), TextMuted)
            };
        }

        public string Version => "Version 2.1.0";
        public string Copyright => "© 2026 Solrevo Software";

        /// <summary>
        /// This value is computed from Jobs and has no change notice of its own, so code that
        /// changes Jobs must raise it by hand, as AddCreatedJob does.
        /// </summary>
        public bool IsJobsEmpty => Jobs.Count == 0;

        public bool IsDeleteConfirmationVisible
        {
            get => isDeleteConfirmationVisible;
            // The change notice is raised on every set, even when the value is unchanged; the
            // caller-name attribute fills in this property's name.
            set
            {
                isDeleteConfirmationVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<BackupJobStat> Stats { get; }

        public ObservableCollection<BackupJobListItem> Jobs { get; }

        public ICommand DashboardCommand { get; }
        public ICommand CreateBackupJobCommand { get; }
        public ICommand BackupJobsCommand { get; }
        public ICommand ShowJobRunningCommand { get; }
        public ICommand ShowDeleteConfirmationCommand { get; }
        public ICommand CancelDeleteCommand { get; }
        public ICommand DeleteJobCommand { get; }

        /// <summary>
        /// Any source type other than SharePoint is labelled "Mailbox + OneDrive" and gets the blue
        /// default icon; a null draft throws on the first read.
        /// </summary>
        public void AddCreatedJob(CreateBackupJobDraft draft)
        {
            var sourceType = draft.SourceType == BackupSourceType.SharePoint
                ? "SharePoint"
                : "Mailbox + OneDrive";
            var icon = draft.SourceType == BackupSourceType.SharePoint ? "S" : "\uE715";
            var color = draft.SourceType == BackupSourceType.SharePoint ? Teal : Blue;

            // Inserting at index 0 puts the newest job first, and Insert raises the collection's
            // own change event.
            Jobs.Insert(
                0,
                new BackupJobListItem(
                    draft.JobName,
                    sourceType,
                    draft.BackupType,
                    draft.BackupMethod,
                    draft.BackupDestinationPath,
                    "Not started",
                    "Not Started",
                    icon,
                    color,
                    Brush("#F3F4F6"),
                    TextMuted));

            // The stat is replaced with a modified copy rather than edited, so the collection
            // signals a replace at index 0 and bound views refresh. For example, with the five
            // seeded jobs, one add makes the count 6 and the value "6".
            Stats[0] = Stats[0] with { Value = Jobs.Count.ToString() };
            OnPropertyChanged(nameof(IsJobsEmpty));
        }

        /// <summary>
        /// ColorConverter parses the hex text and throws if it is malformed; freezing makes the
        /// brush read-only so it can be shared.
        /// </summary>
        private static SolidColorBrush Brush(string color)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            brush.Freeze();
            return brush;
        }
    }
}
