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
    private readonly DispatcherTimer _updateTimer;

    MonitoringViewModel monitoringView;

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

        Stats = new ObservableCollection<DashboardStat>
        {
            new("Total Jobs", "0", "\uE821", Blue, Brush("#EAF2FF")),
            new("Running Jobs", "0", "\uE768", Green, Brush("#E8F7EC")),
            new("Completed Jobs", "0", "\uE73E", Green, Brush("#E8F7EC")),
            new("Failed Jobs", "0", "\uE7BA", Red, Brush("#FDECEC")),
            new("", "", "\uE823", Blue, Brush("#EAF2FF"))
        };

        Actions = new ObservableCollection<ActionCard>
        {
            new("Create Backup Job", "Set up a new backup for Mailbox, OneDrive, SharePoint, or multiple users.", "\uE710", Blue, Brush("#EAF2FF")),
            new("Manage Jobs", "Run, edit, pause, or delete existing backup jobs.", "\uE821", Green, Brush("#E8F7EC")),
            new("View Reports & Logs", "Check backup history, failed items, and export reports.", "\uE9D9", Purple, Brush("#F0ECFF")),
            new("Storage & Format Settings", "Manage local backup path and default output formats.", "\uE958", Orange, Brush("#FFF4E4"))
        };

        // Recent jobs are fixed sample rows and are not touched by the periodic refresh.
        RecentJobs = new ObservableCollection<BackupJob>
        {
            new("Finance Backup", "Mailbox + OneDrive", "24 users", "Selective", "Incremental", "PST + Original Files",
             "D:\\Office365Backup\\Finance\\", "Today, 10:30 AM", "Completed", "Run",
             "\uE715", Blue, Brush("#E7F6EC"), Green),

            new("HR SharePoint Backup", "SharePoint", "8 users", "Selective", "Incremental", "PDF + ZIP",
             "E:\\O365Backup\\HR\\", "Yesterday", "Failed", "View Log",
             "S", Teal, Brush("#FDECEC"), Red),

            new("Sales OneDrive Backup", "OneDrive", "16 users", "Complete", "Full", "Original Files",
             "D:\\Backup\\Sales\\", "Today, 08:15 AM", "Running", "Resume",
             "\uE753", Blue, Brush("#EAF2FF"), Blue),

            new("Executive Backup", "Mailbox + OneDrive + SharePoint", "5 users", "Complete", "Full", "PST + MSG + ZIP",
             "D:\\ExecBackup\\", "24 May 2026", "Scheduled", "Edit",
             "\uE715", Blue, Brush("#F3F4F6"), TextMuted)
        };
        // Loads real counts once right away so the tiles do not sit at "0" until the first tick.
        JobdetailFect();

        // Refreshes the stats every 5 seconds; the timer is never stopped here, so it keeps this
        // view model alive while ticking.
        _updateTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(5)
        };

        _updateTimer.Tick += Timer_Tick;
        _updateTimer.Start();
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        JobdetailFect();
    }

    public void JobdetailFect()
    {
        // A new storage service is created on every tick, so each refresh rereads the stored jobs.
        var storage = new LocalOprations.XmlJobStorageService();
        var jobs = storage.GetJobs();
        // A null job list leaves the previous tile values on screen instead of zeroing them.
        if (jobs == null) return;

        // Total status and total jobs.
        int totalJobs = jobs.Count;
        int runningJobs = 0, completedJobs = 0, failedJobs = 0;

        foreach (var job in jobs)
        {
            // Status matching is exact and case-sensitive; any other status, such as "Scheduled",
            // counts only toward the total.
            if (job.ScheduleStatus == "Running") runningJobs++;
            else if (job.ScheduleStatus == "Completed") completedJobs++;
            else if (job.ScheduleStatus == "Failed") failedJobs++;
        }

        // Important: UI  thread should pass
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Clearing and re-adding replaces all five tiles every tick; any view holding a tile
            // object gets a new one each refresh.
            Stats.Clear();
            Stats.Add(new DashboardStat("Total Jobs", totalJobs.ToString(), "\uE821", Blue, Brush("#EAF2FF")));
            // Running count comes from the static counter on MonitoringViewModel, not from the
            // stored schedule status, so runningJobs computed above is never shown.
            Stats.Add(new DashboardStat("Running Jobs", MonitoringViewModel.countRuningg.ToString(), "\uE768", Green, Brush("#E8F7EC")));
            Stats.Add(new DashboardStat("Completed Jobs", completedJobs.ToString(), "\uE73E", Green, Brush("#E8F7EC")));
            Stats.Add(new DashboardStat("Failed Jobs", failedJobs.ToString(), "\uE7BA", Red, Brush("#FDECEC")));
            // The fifth tile keeps an empty title and value so the layout stays at five cards.
            Stats.Add(new DashboardStat("", "", "\uE823", Blue, Brush("#EAF2FF")));
        });
    }

    public string TenantStatus => "Tenant Connected";

    public string LicenseStatus => "Licensed";

    public string Version => "Version 1.0.0.1";

    public string Copyright => "© 2026 Solrevo Software";

    public ObservableCollection<ServiceChip> ServiceChips { get; }

    public ObservableCollection<DashboardStat> Stats { get; }

    public ObservableCollection<ActionCard> Actions { get; }

    public ObservableCollection<BackupJob> RecentJobs { get; }

    public ICommand CreateBackupJobCommand { get; }

    public ICommand BackupJobsCommand { get; }

    private static readonly SolidColorBrush Blue = Brush("#1F66D1");
    private static readonly SolidColorBrush Green = Brush("#16813A");
    private static readonly SolidColorBrush Red = Brush("#DC2626");
    private static readonly SolidColorBrush Orange = Brush("#E87910");
    private static readonly SolidColorBrush Purple = Brush("#6842D8");
    private static readonly SolidColorBrush Teal = Brush("#008C99");
    private static readonly SolidColorBrush TextMuted = Brush("#5E6673");

    private static SolidColorBrush Brush(string color)
    {
        var brush = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(color));

        // Frozen brushes are read-only and can be shared across threads and by every static field
        // below.
        brush.Freeze();
        return brush;
    }
}
