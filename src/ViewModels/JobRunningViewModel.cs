/*
 * Supplies a fixed sample of a running job for the progress screen: four status steps and four
 * timestamped log lines, all set once in the constructor and never updated. The two records are
 * immutable rows the view binds to, and BackToJobsCommand runs the supplied backup-jobs action.
 */
using Solrevo.Office365Backup.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Solrevo.Office365Backup.ViewModels;

public sealed class JobRunningViewModel : ViewModelBase
{
    public JobRunningViewModel(
     Action showDashboard,
      Action showCreateBackupJob,
      Action showBackupJobs,
      Action showReportsLogs)
    {

        BackToJobsCommand = new RelayCommand(showBackupJobs);

        // Exactly one step has IsRunning true, and the pending step has an empty icon string.
        StatusSteps = new ObservableCollection<JobStatusStep>
        {
            new(
                "Connecting to Microsoft 365...",
                "Completed",
                "\uE73E",
                IsCompleted: true,
                IsRunning: false),

            new(
                "Fetching mailbox folders...",
                "Completed",
                "\uE73E",
                IsCompleted: true,
                IsRunning: false),

            new(
                "Downloading items...",
                "In progress",
                "\uE916",
                IsCompleted: false,
                IsRunning: true),

            new(
                "Saving backup locally...",
                "Pending",
                "",
                IsCompleted: false,
                IsRunning: false)
        };

        LogItems = new ObservableCollection<JobLogItem>
        {
            new(
                "10:30 AM",
                "Authentication successful"),

            new(
                "10:31 AM",
                "Mailbox scan started"),

            new(
                "10:32 AM",
                "245 items processed"),

            new(
                "10:33 AM",
                "Backup saved to local path")
        };
    }

    public string Version => "Version 2.1.0";


    public string Copyright => "© 2026 Solrevo Software";


    public ObservableCollection<JobStatusStep> StatusSteps { get; }

    public ObservableCollection<JobLogItem> LogItems { get; }

    public ICommand BackToJobsCommand { get; }
}

/// <summary>
/// One step row; IsCompleted and IsRunning are separate flags, so a pending step has both false.
/// </summary>
public sealed record JobStatusStep(
    string Title,
    string State,
    string Icon,
    bool IsCompleted,
    bool IsRunning);


/// <summary>
/// One log row; the time is plain text rather than a DateTime, so it is shown exactly as given.
/// </summary>
public sealed record JobLogItem(
    string Time,
    string Message);
