/*
 * Lists backup jobs and their run history for the reports screen. Jobs are read from XML job
 * storage into HistoryJob, and a five-second DispatcherTimer keeps that list in sync. Selecting a
 * job loads its sessions from XML, adjusts each session's status against the job's Task Scheduler
 * task, and lists the job's user mappings under its newest session. SessionView opens a modal
 * window for one session of the selected job. RefreshCommand repeats the job and session reload on
 * demand, and IsLoading keeps a second refresh from starting while one is running.
 */
using CommonAPI;
using LocalOprations;
using MOCommunicator;
using Microsoft.Win32.TaskScheduler;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Services;
using Solrevo.Office365Backup.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace Solrevo.Office365Backup.ViewModels;

public sealed class ReportsLogsViewModel : ViewModelBase
{
    public ICommand UserHistoryListCommand { get; set; }
    public ICommand jobhistoryShow { get; set; }

    public ICommand RefreshCommand { get; }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }
    public ObservableCollection<HistoryJobsModel> HistoryJob { get; set; } = new ObservableCollection<HistoryJobsModel>();
    public ObservableCollection<ReportHistoryItemUser> History { get; } = new();
    public ObservableCollection<SessionItem> Sessions { get; } = new();
    private string jobid;
    private string sessionid;
    public TypeEnum type;
    private string userid;
    public ReportsLogsViewModel(
        Action showDashboard,
        Action showCreateBackupJob,
        Action showBackupJobs,
        Action showReportsLogs)
    {
        jobhistoryShow = new RelayCommand(jobhistory);
        UserHistoryListCommand = new RelayCommand<SessionItem>(SessionView);
        RefreshCommand = new RelayCommand(ExecuteRefresh);
        // Holds one metric whose text fields are all empty.
        this.Metrics = new ObservableCollection<ReportMetric>
        {
            new ReportMetric("", "", "", "", Green, Brush("#E8F7EC"))
        };
        // The job list is filled before the timer starts, so the first tick only reconciles
        // changes.
        this.jobhistory();
        SetupTimer();
    }

    /// <summary>
    /// If no job is selected, currentJobId is "", which matches no job unless one is stored with an
    /// empty id, so the error box appears. The job type comes from the first user mapping's Type
    /// string.
    /// </summary>
    public void SessionView(SessionItem selectedSession)
    {
        if (selectedSession == null) return;
        string currentJobId = SelectedJob?.jobid ?? "";
        string sessionId = selectedSession.sessionId;
        var matchedJob = HistoryJob.FirstOrDefault(x => x.jobid == currentJobId);
        if (matchedJob == null)
        {
            MessageBox.Show("Matched job not found in history.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        var folders = new XmlUserMappingService().Read(matchedJob.jobid);
        TypeEnum jobType = TypeEnum.MicrosoftTeamSessionBackup;
        if (folders != null && folders.Count > 0)
        {
            // A Type string that names no TypeEnum member makes Enum.Parse throw, and that job
            // falls back to the same default used when there are no mappings.
            try { jobType = (TypeEnum)Enum.Parse(typeof(TypeEnum), folders.First().Type); }
            catch (Exception) { jobType = TypeEnum.MicrosoftTeamSessionBackup; }
        }
        var win = new SessionViewPop();
        win.LoadSessionBackup(currentJobId, sessionId, jobType, "");
        win.ShowDialog();
    }
    private HistoryJobsModel _selectedJob;
    public HistoryJobsModel SelectedJob
    {
        get
        {
            return _selectedJob;
        }
        set
        {
            // Setting the same job again is ignored. Without this check, each rebind would reload
            // and clear both lists.
            if (_selectedJob != value)
            {
                _selectedJob = value;
                OnPropertyChanged(nameof(SelectedJob));
                if (_selectedJob != null)
                    LoadSessions(_selectedJob);
                else
                {

                    Sessions.Clear();
                    this.History.Clear();
                }
            }
        }
    }

    private DispatcherTimer _timer;
    /// <summary>
    /// A DispatcherTimer raises Tick on the UI thread, so the collection updates in Timer_Tick and
    /// LoadSessions run without marshalling. Each tick rebuilds Sessions and History for the
    /// selected job.
    /// </summary>
    private void SetupTimer()
    {
        _timer = new DispatcherTimer();
        _timer.Interval = TimeSpan.FromSeconds(5);
        _timer.Tick += Timer_Tick;
        _timer.Start();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        jobhistory();
        if (SelectedJob != null)
            LoadSessions(SelectedJob);
    }

    private async void ExecuteRefresh()
    {
        // The flag is set before the first await, so repeated clicks during a refresh return here.
        if (IsLoading) return;

        try
        {
            IsLoading = true;
            await Task.Delay(100);
            // The selection is captured before the awaits, so a selection change mid-refresh does
            // not change which job is reloaded.
            var activeJob = SelectedJob;
            await Task.Run(() =>
            {
                jobhistory();
            });
            if (activeJob != null)
            {
                await Task.Run(() =>
                {
                });
                LoadSessions(activeJob);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Error refreshing data: " + ex.Message,
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // This runs on success and on error alike, so the command is never left blocked.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reconciles HistoryJob with the stored jobs rather than rebuilding it. Job objects that stay
    /// in storage keep their identity, so SelectedJob and any UI selection bound to them survive
    /// each five-second poll. A null result from storage leaves the list untouched.
    /// </summary>
    private void jobhistory()
    {
        var storage = new XmlJobStorageService();
        var currentJobs = storage.GetJobs();
        if (currentJobs == null) return;

        var jobIdsInXml = currentJobs.Select(j => j.Id).ToList();
        // Invoke marshals the collection changes to the UI thread, because ExecuteRefresh calls
        // this method from a pool thread through Task.Run.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // remove deleted jobs
            for (int i = HistoryJob.Count - 1; i >= 0; i--)
            {
                if (!jobIdsInXml.Contains(HistoryJob[i].jobid))
                    HistoryJob.RemoveAt(i);
            }
            foreach (var job in currentJobs)
            {
                var existing = HistoryJob.FirstOrDefault(j => j.jobid == job.Id);
                if (existing == null)
                {
                    HistoryJob.Add(new HistoryJobsModel
                    {
                        jobid = job.Id,
                        jobname = job.Name
                    });
                }
                else if (existing.jobname != job.Name)
                {
                    // The name is updated in place, and jobname raises PropertyChanged, so a
                    // renamed job refreshes in the list without being replaced.
                    existing.jobname = job.Name;
                }
            }
        });

    }
    private void ShowJobHistory(string jobid, string sessionid)
    {
        var mgr = new XmlUserMappingService();
        var items = mgr.Read(jobid);
        if (items == null) return;
        // Adds one row per user mapping, under the given session.
        foreach (var userMapping in items)
        {
            History.Add(new ReportHistoryItemUser
            {
                sessionId = sessionid,
                name = userMapping.Name,
                type = userMapping.Type,
                status = userMapping.Status.ToString(),
            });
        }
    }
    /// <summary>
    /// Rebuilds Sessions for one job, and then History for that job's newest session.
    /// </summary>
    public void LoadSessions(HistoryJobsModel job)
    {
        if (job == null) return;
        var sessionService = new XmlSessionService(job.jobid);
        var sessions = sessionService.GetAllSessions();
        var matchedService = "";
        // Both lists are cleared first, so a job that never ran shows none of the previous job's
        // rows.
        Sessions.Clear();
        this.History.Clear();
        if (sessions == null) return;
        using var ts = new TaskService();
        // Looks up a scheduled task named by the job id; the second argument searches subfolders
        // too. If no task is found, matchedService stays "".
        var task = ts.FindTask(job.jobid, true);
        if (task != null)
        {
            matchedService = task.State.ToString();
        }
       

        foreach (var session in sessions)
        {
            string status = "";
            // The task state decides what a stored status means. Completed sessions always keep
            // their status. Any other status that differs from the task state becomes Stopped. For
            // example, a session recorded as Running while the task is Ready shows Stopped, while
            // Running with a Running task keeps Running.
            if (matchedService != session.Status)
            {
                if (session.Status == "Running" && matchedService == "Running")
                    status = session.Status;
                else if (session.Status == "Completed")
                    status = session.Status;
                else
                    status = "Stopped";
            }
            else
                status = session.Status;
            
            var startTimeString = "";
            var endTimeString = "";
            // Stored times are treated as UTC whatever their Kind, then shown in local time in
            // 12-hour form. For example, 14:05:09 UTC on a machine at UTC+1 shows 03:05:09 PM in
            // the time part.
            startTimeString = DateTime.SpecifyKind(session.StartTime, DateTimeKind.Utc)
                  .ToLocalTime()
                  .ToString("dd/MM/yyyy hh:mm:ss tt");

            // A session with no end time gets an empty end column.
            if (session.EndTime.HasValue)
                endTimeString = DateTime.SpecifyKind(session.EndTime.Value, DateTimeKind.Utc)
                      .ToLocalTime()
                      .ToString("dd/MM/yyyy hh:mm:ss tt");

            Sessions.Add(new SessionItem
            {
                sessionId = session.SessionId,
                status = status,
                startTime = startTimeString,
                endTime = endTimeString
            });
        }
        // The items carry the job's current statuses, so they are shown once, under the latest session.
        if (sessions.Count > 0)
            ShowJobHistory(job.jobid, sessions.MaxBy(s => s.StartTime).SessionId);

    }
  
    public string Version => "Version 2.1.0";
    public string Copyright => "© 2026 Solrevo Software";
    public ObservableCollection<ReportMetric> Metrics { get; }
    private static readonly SolidColorBrush Blue = Brush("#1F66D1");
    private static readonly SolidColorBrush Green = Brush("#16813A");
    private static readonly SolidColorBrush Red = Brush("#DC2626");
    private static readonly SolidColorBrush Orange = Brush("#D97706");
    private static readonly SolidColorBrush Purple = Brush("#6842D8");
    /// <summary>
    /// ConvertFromString throws on a string that is not a colour. Freezing makes the brush
    /// immutable, so one static instance can be shared by every view and thread.
    /// </summary>
    private static SolidColorBrush Brush(string color)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        brush.Freeze();
        return brush;
    }
}
public class SessionItem: ViewModelBase
{
    public string jobUsers { get; set; }
    public string sessionId { get; set; }
    public string status { get; set; }
    public string startTime { get; set; }
    public string endTime { get; set; }
}
public class ReportHistoryItemUser : ViewModelBase
{
    public string sessionId { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public string status { get; set; }
    public string jobUsers { get; set; }
}
/// <summary>
/// Only jobname raises change notifications, because jobhistory changes only the name of an
/// existing entry.
/// </summary>
public class HistoryJobsModel : ViewModelBase
{
    private string _jobname;
    public string jobid { get; set; }
    public string jobname
    {
        get
        {
            return _jobname;
        }
        set
        {
            _jobname = value;
            OnPropertyChanged(nameof(jobname));
        }
    }
    public string jobUsers { get; set; }

}
