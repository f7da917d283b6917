/*
 * View models for the application shell and a few bindable helper types. ShellViewModel builds the
 * navigation items and every screen view model once. It hands its private Show methods to the
 * screens as callbacks, so any screen can switch CurrentViewModel and the navigation highlight. A
 * DispatcherTimer re-runs the license check every ten seconds and pushes the resulting label into
 * the dashboard. SharePointSiteOption is a selectable list row, and SelectedItemMetadata is a
 * plain holder for a picked drive item.
 */
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Services;
using Solrevo.Office365Backup.Views;
using LicenseApi; //License
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Solrevo.Office365Backup.ViewModels;

/// <summary>
/// Only IsSelected and IsActive raise PropertyChanged. Siteurl can be reassigned, but bindings will
/// not see the new value.
/// </summary>
public sealed class SharePointSiteOption : ViewModelBase
{
    private bool isSelected;
    private bool isActive;

    public SharePointSiteOption(
        string initials,
        string name,
        string id,
        string weburl,
        bool isSelected,
        string color)
    {
        Initials = initials;
        Name = name;
        Id = id;
        Siteurl = weburl;
        // Writes the backing field, so building an option raises no change notification.
        this.isSelected = isSelected;
        Color = color;
    }

    public string Initials { get; }

    public string Name { get; }

    public string Siteurl { get; set; }

    public string Id { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public string Color { get; }


    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            OnPropertyChanged(nameof(IsActive));
        }
    }
}


/// <summary>
/// Has no change notification, so values changed after binding do not reach the view.
/// </summary>
public class SelectedItemMetadata
{
    public string SiteId { get; set; }
    public string DriveId { get; set; }
    public string FolderOrFileId { get; set; }
    public string ParentFolder { get; set; }
    public string folderPaths { get; set; }
    public string Name { get; set; }
    public bool IsFolder { get; set; }

    public string Path { get; set; }
}


public sealed class ShellViewModel : ViewModelBase
{
    ViewModelBase currentViewModel;
    private LicenseController m_LicController;
         int m_ToolId = 33;
         int m_ModuleId = 34;
         string m_ToolName = "Solrevo Office 365 Backup";
         ToolVersion m_ToolVersion = ToolVersion.DemoVersion;
    private DispatcherTimer _timer;
    private string _lic = "Demo Version";
    private bool _isLicence = false;

    public ShellViewModel()
    {
        try
        {
            // In the designer this returns early, leaving NavigationItems and every screen null,
            // with no license check and no timer.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }
            // Only Dashboard starts selected, which matches the initial CurrentViewModel.
            NavigationItems = new ObservableCollection<NavigationItem>
            {
                new("Dashboard", "\uE9D2", true,
                    new RelayCommand(ShowDashboard)),
                new("Create Backup Job", "\uE710", false,
                    new RelayCommand(ShowCreateBackupJob)),
                new("Backup Jobs", "\uE821", false,
                    new RelayCommand(ShowBackupJobs)),
                new("Reports / Logs", "\uE9D9", false,
                    new RelayCommand(ShowReportsLogs)),
                new("Help", "\uE897", false,
                    new RelayCommand(() => helpClick()))
            };
            Monitoring = new MonitoringViewModel(this);
            // Must be built before CreateBackupJob, which receives its AddCreatedJob method as a
            // delegate; a null BackupJobs there would throw.
            BackupJobs = new BackupJobsViewModel(
                                    ShowDashboard,
                                    ShowCreateBackupJob,
                                    ShowBackupJobs,
                                    ShowJobRunning,
                                    ShowReportsLogs);

            Dashboard = new DashboardViewModel(
                ShowCreateBackupJob,
                ShowBackupJobs,
                ShowReportsLogs);

            CreateBackupJob = new CreateBackupJobViewModel(
                ShowDashboard,
                ShowBackupJobs,
                BackupJobs.AddCreatedJob);
            JobRunning = new JobRunningViewModel(
                ShowDashboard,
                ShowCreateBackupJob,
                ShowBackupJobs,
                ShowReportsLogs);
            ReportsLogs = new ReportsLogsViewModel(
                ShowDashboard,
                ShowCreateBackupJob,
                ShowBackupJobs,
                ShowReportsLogs);

            // Sets the field rather than the property, so no PropertyChanged is raised during
            // construction.
            currentViewModel = Dashboard;

            // This check is repeated at once by licenses(), which builds its own controller; any
            // exception here is shown, leaving the demo defaults and possibly unbuilt screens.
            m_LicController = new LicenseController(m_ToolId, m_ToolName);
            m_ToolVersion = m_LicController.GetLicenceStatus(15);
            licenses();
            SetupTimer();
        }
        catch (Exception ex)
        {
            // Any failure above leaves the shell partly built; later screens and the timer may be
            // missing.
            MessageBox.Show(ex.Message);
        }
    }
    private void SetupTimer()
    {
        _timer = new DispatcherTimer();
        // Every tick builds a fresh LicenseController, so a license activated while the app runs
        // shows within about ten seconds.
        _timer.Interval = TimeSpan.FromSeconds(10); // set interval time        
        _timer.Tick += Timer_Tick;
        _timer.Start(); // start the timer
    }
    void helpClick()
    {
        try
        {
            // Shell execution opens the address in the default browser. A failure shows the full
            // exception text instead of only its message.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "https://support.example/contactUs", UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString());
        }
    }
    /// <summary>
    /// DispatcherTimer raises Tick on the UI thread, so licenses() can set bound properties
    /// directly. An exception here is not caught.
    /// </summary>
    private void Timer_Tick(object? sender, EventArgs e)
    {

        licenses();
    }
    public string Lic
    {
        get { return _lic; }
        set
        {
            _lic = value;
            OnPropertyChanged(nameof(Lic));
        }
    }
    public bool IsLicence
    {
        get { return _isLicence; }
        set
        {
            _isLicence = value;
            OnPropertyChanged(nameof(IsLicence));
        }
    }
    /// <summary>
    /// Any status other than DemoVersion maps to "Professional". The label is copied into
    /// Dashboard.LicenseStatus on every call, including the first one from the constructor.
    /// </summary>
    public void licenses()
    {
        m_LicController = new LicenseController(m_ToolId, m_ToolName);
        m_ToolVersion = m_LicController.GetLicenceStatus(15);
        if (m_ToolVersion == ToolVersion.DemoVersion)
        {
            Lic = "Demo Version";
            IsLicence = false;
        }
        else
        {
            Lic = "Professional";
            IsLicence = true;
        }
        Dashboard.LicenseStatus = Lic;
    }
    public DashboardViewModel Dashboard { get; }

    public CreateBackupJobViewModel CreateBackupJob { get; }
    public MonitoringViewModel Monitoring { get; }

    public BackupJobsViewModel BackupJobs { get; }
    public JobRunningViewModel JobRunning { get; }

    public ReportsLogsViewModel ReportsLogs { get; }

    public string Version => "Version 1.0.0.1";

    public string Copyright => "© 2026 Solrevo Software";

    public ObservableCollection<NavigationItem> NavigationItems { get; }

    public ViewModelBase CurrentViewModel
    {
        get => currentViewModel;
        private set
        {
            currentViewModel = value;
            OnPropertyChanged(nameof(CurrentViewModel));
        }
    }

    /// <summary>
    /// Builds a new detail view model on each call, with ShowBackupJobs as its way back. Passing an
    /// empty title to SelectNavigation clears every highlight, since no item has an empty title.
    /// </summary>
    public void ShowMonitoringDetail(string jobId,string error="")
    {
        CurrentViewModel = new MonitoringDetailViewModel(jobId,error, ShowBackupJobs);
        SelectNavigation("");
    }
    private void ShowDashboard()
    {
        CurrentViewModel = Dashboard;
        SelectNavigation("Dashboard");
    }

    private void ShowCreateBackupJob()
    {
        CurrentViewModel = CreateBackupJob;
        SelectNavigation("Create Backup Job");
    }

    private void ShowBackupJobs()
    {
        // The "Backup Jobs" entry shows Monitoring, not the BackupJobs view model.
        CurrentViewModel = Monitoring;
        SelectNavigation("Backup Jobs");
    }

    private void ShowJobRunning()
    {
        // Leaves the navigation highlight as it was, because no SelectNavigation call follows.
        CurrentViewModel = JobRunning;
    }

    private void ShowReportsLogs()
    {
        CurrentViewModel = ReportsLogs;
        SelectNavigation("Reports / Logs");
    }

    /// <summary>
    /// Each item is replaced by a with-copy rather than mutated, and the indexed assignment raises
    /// a Replace notification so the list redraws. For example, with "Backup Jobs", Dashboard
    /// becomes false and the third item becomes true.
    /// </summary>
    private void SelectNavigation(string title)
    {
        for (var index = 0; index < NavigationItems.Count; index++)
        {
            var item = NavigationItems[index];
            NavigationItems[index] = item with { IsSelected = item.Title == title };
        }
    }
}
