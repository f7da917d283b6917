/*
 * Backs the dashboard: fixed service chips and action cards, plus job tiles and a recent-jobs list
 * rebuilt from locally stored jobs. The constructor turns the navigation actions into commands,
 * loads the jobs once, then starts a five-second DispatcherTimer whose ticks repeat that load.
 * Each load reads every job through the XML job storage, counts the jobs by ScheduleStatus, and
 * replaces the Stats and RecentJobs contents on the application dispatcher. The licence label is
 * set from outside and raises its own change.
 */
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Solrevo.Office365Backup.ViewModels;

public sealed class DashboardViewModel : ViewModelBase
{
    /// <summary>
    /// Created without an explicit dispatcher, so it ticks on the thread that built this view
    /// model.
    /// </summary>
    private readonly DispatcherTimer _updateTimer;

    MonitoringViewModel monitoringView;
    private string licenseStatus;

    public DashboardViewModel(
        Action showCreateBackupJob,
        Action showBackupJobs,
        Action showReportsLogs)
    {
        CreateBackupJobCommand = new RelayCommand(showCreateBackupJob);
        BackupJobsCommand = new RelayCommand(showBackupJobs);
        ServiceChips = new ObservableCollection<ServiceChip>
        {
            new("Mailbox Backup", "\uE715", Blue),
            new("OneDrive Backup", "\uE753", Blue),
            new("SharePoint Backup", "S", Teal),
            new("Multiple Microsoft 365 Users", "\uE716",Green),
            new("Full & Incremental", "\uE895", Purple),
            new("PST / EML / MSG / PDF / ZIP / Original", "\uE8A5", Orange)
        };

        // Placeholder tiles showing "0" until the fetch replaces the whole collection; the fifth
        // tile has no title or value.
        Stats = new ObservableCollection<DashboardStat>
        {
            new("Total Jobs", "0", "\uE821", Blue, Brush("#EAF2FF")),
            new("Running Jobs", "0", "\uE768", Green, Brush("#E8F7EC")),
            new("Completed Jobs", "0", "\uE73E", Green, Brush("#E8F7EC")),
            new("Failed Jobs", "0", "\uE7BA", Red, Brush("#FDECEC")),
            new("", "", "\uE823", Blue, Brush("#EAF2FF"))
        };

        // Only the first three cards get a command; the storage card is built without one.
        Actions = new ObservableCollection<ActionCard>
        {
            new("Create Backup Job", "Set up a new backup for Mailbox, OneDrive, SharePoint, or multiple users.", "\uE710", Blue, Brush("#EAF2FF"), CreateBackupJobCommand),
            new("Manage Jobs", "Run, edit, pause, or delete existing backup jobs.", "\uE821", Green, Brush("#E8F7EC"), BackupJobsCommand),
            new("View Reports & Logs", "Check backup history, failed items, and export reports.", "\uE9D9", Purple, Brush("#F0ECFF"), new RelayCommand(showReportsLogs)),
            new("Storage & Format Settings", "Manage local backup path and default output formats.", "\uE958", Orange, Brush("#FFF4E4"))
        };

        RecentJobs = new ObservableCollection<BackupJob>();
        // Loads real counts and recent jobs once right away so they do not wait for the first tick.
        JobdetailFetch();

        _updateTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(5)
        };

        _updateTimer.Tick += Timer_Tick;
        _updateTimer.Start();
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        JobdetailFetch();
    }

    /// <summary>
    /// Rebuilds the figures from scratch on every call. A new storage service reads all jobs, and a
    /// null result returns early, leaving the previous tiles and rows in place. Statuses other than
    /// the three named ones add only to the total; for example, Running, Completed, Completed,
    /// Paused gives a total of 4, completed 2 and failed 0.
    /// </summary>
    public void JobdetailFetch()
    {
        var storage = new LocalOprations.XmlJobStorageService();
        var jobs = storage.GetJobs();
        if (jobs == null) return;

        // Total status and total jobs.
        int totalJobs = jobs.Count;
        int runningJobs = 0, completedJobs = 0, failedJobs = 0;

        foreach (var job in jobs)
        {
            if (job.ScheduleStatus == "Running") runningJobs++;
            else if (job.ScheduleStatus == "Completed") completedJobs++;
            else if (job.ScheduleStatus == "Failed") failedJobs++;
        }

        // Important: UI  thread should pass
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Clearing and re-adding all five tiles keeps their order fixed: total, running,
            // completed, failed, blank.
            Stats.Clear();
            Stats.Add(new DashboardStat("Total Jobs", totalJobs.ToString(), "\uE821", Blue, Brush("#EAF2FF")));
            // The Running tile takes its figure from MonitoringViewModel.countRunning.
            Stats.Add(new DashboardStat("Running Jobs", MonitoringViewModel.countRunning.ToString(), "\uE768", Green, Brush("#E8F7EC")));
            Stats.Add(new DashboardStat("Completed Jobs", completedJobs.ToString(), "\uE73E", Green, Brush("#E8F7EC")));
            Stats.Add(new DashboardStat("Failed Jobs", failedJobs.ToString(), "\uE7BA", Red, Brush("#FDECEC")));
            Stats.Add(new DashboardStat("", "", "\uE823", Blue, Brush("#EAF2FF")));
            // Jobs are stored in the order they were created, so the newest come last.
            RecentJobs.Clear();
            // Enumerable.Reverse yields a reversed sequence without reordering the stored list;
            // with six stored jobs, jobs 6, 5, 4 and 3 are shown, newest first, and fewer than
            // four jobs are all shown.
            foreach (var job in Enumerable.Reverse(jobs).Take(4))
                RecentJobs.Add(RecentJob(job));
        });
    }

    /// <summary>
    /// A recent-jobs row from what the stored job holds. The job keeps no output format or last
    /// run, so those show "N/A", as the Backup Jobs screen shows a missing value.
    /// </summary>
    private static BackupJob RecentJob(CommonAPI.Job job)
    {
        // Keeps only items marked isSelected, and yields an empty list when the service is off or
        // its list is null, so the counts below never see null.
        List<CommonAPI.Items> Selected(bool on, List<CommonAPI.Items> items) =>
            on && items != null ? items.Where(x => x.isSelected).ToList() : new();
        var mail = Selected(job.isMailBoxSelected, job.MailBoxUsersList);
        var drive = Selected(job.isOneDriveSelected, job.OneDriveUsersList);
        var sites = Selected(job.isSitesSelected, job.SitesList);
        // Names each service with at least one selected item, in fixed order: mailbox and
        // SharePoint picks give "Mailbox + SharePoint", and nothing selected gives an empty
        // string. Below, any selected site switches the count to sites only: site ids A, A, B give
        // "2 sites". Without sites, mailbox and OneDrive ids are merged before de-duplication, so
        // user u1 in both plus u2 in mailbox gives "2 users".
        string source = string.Join(" + ", new[] { ("Mailbox", mail), ("OneDrive", drive), ("SharePoint", sites) }
            .Where(s => s.Item2.Count > 0).Select(s => s.Item1));
        // Each user or site has one entry per selected folder or file, all under its own id.
        string count = sites.Count > 0
            ? $"{sites.Select(x => x.Id).Distinct().Count()} sites"
            : $"{mail.Concat(drive).Select(x => x.Id).Distinct().Count()} users";
        // Picks a background and text brush pair by status; a null or unknown status falls to the
        // grey pair.
        var (back, text) = job.ScheduleStatus switch
        {
            "Completed" => (Brush("#E7F6EC"), Green),
            "Failed" => (Brush("#FDECEC"), Red),
            "Running" => (Brush("#EAF2FF"), Blue),
            _ => (Brush("#F3F4F6"), TextMuted)
        };
        // Selective wins if any service's selective flag is set, and Incremental if any
        // incremental flag is set. The row icon is the teal SharePoint letter when sites are
        // chosen, otherwise the Mailbox chip's glyph in blue.
        return new BackupJob(job.Name, source, count,
            job.MailselectiveBackup || job.OneDriveBackupBool || job.SharePointBool ? "Selective" : "Complete",
            job.incrementalMigration || job.incrementalOndrive || job.incrementalSharePoint ? "Incremental" : "Full",
            "N/A", job.DestinationPath, "N/A", job.ScheduleStatus ?? "N/A", "N/A",
            sites.Count > 0 ? "S" : "\uE715", sites.Count > 0 ? Teal : Blue, back, text);
    }

    /// <summary>
    /// Read from the saved accounts each time the dashboard is shown.
    /// </summary>
    public string TenantStatus =>
        new LocalOprations.CredentialXmlRepository(CommonAPI.EnumDomainRole.Source).ReadAll().Count > 0
            ? "Tenant Connected"
            : "No Tenant Connected";

    /// <summary>
    /// The shell's licence label; ShellViewModel.licenses() sets it on each licence check.
    /// </summary>
    public string LicenseStatus
    {
        get => licenseStatus;
        set
        {
            licenseStatus = value;
            OnPropertyChanged(nameof(LicenseStatus));
        }
    }

    public string Version => "Version 1.0.0.1";

    public string Copyright => "© 2026 Solrevo Software";

    public ObservableCollection<ServiceChip> ServiceChips { get; }

    public ObservableCollection<DashboardStat> Stats { get; }

    public ObservableCollection<ActionCard> Actions { get; }

    public ObservableCollection<BackupJob> RecentJobs { get; }

    public ICommand CreateBackupJobCommand { get; }

    public ICommand BackupJobsCommand { get; }

    /// <summary>
    /// Static fields are initialised before any instance exists, so the constructor's chip, tile
    /// and card lists can use these brushes.
    /// </summary>
    private static readonly SolidColorBrush Blue = Brush("#1F66D1");
    private static readonly SolidColorBrush Green = Brush("#16813A");
    private static readonly SolidColorBrush Red = Brush("#DC2626");
    private static readonly SolidColorBrush Orange = Brush("#E87910");
    private static readonly SolidColorBrush Purple = Brush("#6842D8");
    private static readonly SolidColorBrush Teal = Brush("#008C99");
    private static readonly SolidColorBrush TextMuted = Brush("#5E6673");

    /// <summary>
    /// Parses a "#RRGGBB" string into a solid brush and freezes it. A frozen brush cannot change
    /// and can be shared by every control and thread, which lets the static fields be reused. A
    /// string the converter cannot parse throws.
    /// </summary>
    private static SolidColorBrush Brush(string color)
    {
        var brush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(color));

        brush.Freeze();
        return brush;
    }
}
