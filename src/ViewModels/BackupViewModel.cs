/*
 * View models for a WPF backup tool: a lazily loaded, checkable mail folder tree, selectable user
 * options, a job list for monitoring, and a per-job detail screen. The job list is rebuilt every
 * 10 seconds by merging jobs from local XML storage with the state of the Windows Task Scheduler
 * task registered under each job id. The detail screen polls every 5 seconds, reading file
 * progress and per-user item status. Its Start, Pause and Stop write an ExecutionStatus record
 * before changing local flags, and those flags then override the statuses it displays. Paused jobs
 * are kept in a static set, so every detail instance sees the same paused ids, and buttons reach
 * these methods through the RelayCommand classes.
 */
using Microsoft.Win32;
using Solrevo.Office365Backup.ViewModels;
using Solrevo.Office365Backup.Views;
using System.Collections.ObjectModel;
using RelayCommand = Solrevo.Office365Backup.ViewModels.RelayCommand;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TaskService = Microsoft.Win32.TaskScheduler.TaskService;
using TaskState = Microsoft.Win32.TaskScheduler.TaskState;
using Type = CommonAPI.Type;
using StatusEnum = CommonAPI.StatusEnum;

namespace Solrevo.Office365Backup.ViewModels
{
    /// <summary>
    /// One node of a checkable folder tree. A folder starts with one placeholder child, so the tree
    /// shows an expander before any real children exist. Expanding an unloaded folder relabels that
    /// placeholder and raises folderChanged, and whoever handles that event loads the real
    /// children.
    /// </summary>
    public class SelectableFolderNodeMail : ViewModelBase
    {
        /// <summary>
        /// CheckAllChildren writes this field directly on descendant nodes, so their setters never
        /// run and neither propagation nor a path refresh fires once per child.
        /// </summary>
        internal bool _isChecked;
        private bool _isExpanded;
        private string _title;

        // Event to notify parent reducer when lazy-load folder expands
        public Action<bool, bool, bool, string, SelectableFolderNodeMail> folderChanged;

        // Prevents infinite recursion loop when child nodes check the parent checkbox
        private bool _isUpdatingTemplate = false;
        /// <summary>
        /// Only the second constructor sets this. Placeholder children keep the default value.
        /// </summary>
        public Type ExchangeType { get; set; }

        /// <summary>
        /// This class only reads the flag. The handler of folderChanged must set it once children
        /// are loaded, or every later expand asks for another load.
        /// </summary>
        public bool IsLoaded { get; set; }
        /// <summary>
        /// Also checked before raising folderChanged, so a load that is already running is not
        /// requested twice.
        /// </summary>
        public bool IsLoadingInProgress { get; set; }
        public string FolderId { get; set; }
        public string RootUserId { get; set; }
        /// <summary>
        /// A null parent makes the node count as a root in IsRootUser.
        /// </summary>
        public SelectableFolderNodeMail? ParentNode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Static, so one assignment serves every node in every tree. It runs once after each
        /// user-driven change to IsChecked.
        /// </summary>
        public static Action RefreshAllPathsAction { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Indent { get; set; }
        public bool IsFolder { get; set; }

        public ObservableCollection<SelectableFolderNodeMail> Children { get; set; }

        /// <summary>
        /// The placeholder child has an empty title, a null FolderId and isFolder false. It
        /// therefore gets no placeholder of its own, CheckAllChildren skips it, and IsExpanded
        /// relabels it.
        /// </summary>
        public SelectableFolderNodeMail(
            string title,
            string indent,
            bool isChecked,
            bool isFolder,
            string folderId,
            string rootUserId,
            SelectableFolderNodeMail parentNode = null)
        {
            _title = title;
            Indent = indent;
            _isChecked = isChecked;
            IsFolder = isFolder;
            FolderId = folderId;
            RootUserId = rootUserId;

            ParentNode = parentNode;

            Children = new ObservableCollection<SelectableFolderNodeMail>();

            if (IsFolder)
                Children.Add(new SelectableFolderNodeMail(string.Empty, string.Empty, false, false, null, rootUserId, this));
        }
        /// <summary>
        /// The placeholder added here is built with the first constructor, so it does not carry the
        /// exchange value.
        /// </summary>
        public SelectableFolderNodeMail(
       string title,
       string indent,
       bool isChecked,
       bool isFolder,
       string folderId,
       string rootUserId,
       Type exchange,
       SelectableFolderNodeMail parentNode = null)
        {
            _title = title;
            Indent = indent;
            _isChecked = isChecked;
            IsFolder = isFolder;
            FolderId = folderId;
            RootUserId = rootUserId;

            ParentNode = parentNode;

            Children = new ObservableCollection<SelectableFolderNodeMail>();
            ExchangeType = exchange;
            if (IsFolder)
                Children.Add(new SelectableFolderNodeMail(string.Empty, string.Empty, false, false, null, rootUserId, this));
        }

        /// <summary>
        /// A node is a root when its FolderId equals the root user id or it has no parent. For
        /// example, a node built with folderId "u1" and rootUserId "u1" is a root even though it
        /// has a parent.
        /// </summary>
        public bool IsRootUser
        {
            get { return FolderId == RootUserId || ParentNode == null; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value returns early, so it raises no notification, sends
                // nothing to the children and triggers no path refresh.
                if (_isChecked == value) return;

                _isChecked = value;
                OnPropertyChanged("IsChecked");

                // Only run the downward propagation if we aren't already executing a recursive loop
                if (!_isUpdatingTemplate)
                {
                    _isUpdatingTemplate = true;
                    try
                    {
                        // Every real descendant is given the same state. The parent's check state
                        // is never changed here.
                        CheckAllChildren(this, _isChecked);
                    }
                    finally
                    {
                        _isUpdatingTemplate = false;
                    }

                    // The refresh runs once, after the whole subtree has been updated, and stays
                    // outside the try so it runs even after the flag is reset.
                    TriggerCorePathRecalculation();
                }
            }
        }

        /// <summary>
        /// Depth-first walk over the subtree. For each descendant it sets the field and raises
        /// IsChecked without calling the setter, so no nested refresh occurs. A null Children list
        /// ends that branch.
        /// </summary>
        private void CheckAllChildren(SelectableFolderNodeMail node, bool checkState)
        {
            if (node.Children == null) return;

            foreach (var child in node.Children)
            {
                // Skip visual loading placeholders that have empty folder IDs
                if (string.IsNullOrEmpty(child.FolderId) || child.Title == "Loading..." || string.IsNullOrEmpty(child.Title))
                    continue;

                child._isChecked = checkState;
                child.OnPropertyChanged("IsChecked");

                // Recurse descent directly into child memory structure
                CheckAllChildren(child, checkState);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the action on the UI thread and waits for it. A caller on another
        /// thread blocks until the refresh finishes.
        /// </summary>
        private void TriggerCorePathRecalculation()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RefreshAllPathsAction?.Invoke();
            });
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // This test runs even when the value did not change. Setting IsExpanded to true
                // again on an unloaded folder fires folderChanged again, unless IsLoaded or
                // IsLoadingInProgress has been set. Collapsing never fires it.
                if (_isExpanded == true && !IsLoaded && IsFolder && !IsLoadingInProgress)
                {
                    // The placeholder is recognised by its empty title. Once it reads
                    // "Loading...", this branch leaves it alone.
                    if (Children.Count > 0 && string.IsNullOrEmpty(Children[0].Title))
                        Children[0].Title = "Loading...";

                    folderChanged?.Invoke(_isExpanded, IsLoaded, IsFolder, FolderId, this);
                }
            }
        }
    }
    /// <summary>
    /// A user or group choice in a selection list. The IsSelected setter raises SelectionChanged on
    /// every assignment, even when the value is unchanged. The constructor writes the field
    /// directly, so the starting selection raises nothing.
    /// </summary>
    public sealed class Microsoft365UserOption : ViewModelBase
    {
        private bool isActive;
        private bool isSelected;
        public string Initials { get; set; }
        public string Name { get; set; }
        public string UserId { get; set; }

        public bool IsSelected { get => isSelected; set  
            { 
                isSelected = value;
                OnPropertyChanged("IsSelected");
                // The handler receives the UserId the option holds at that moment. The constructor
                // never sets UserId, so the caller must assign it first.
                SelectionChanged?.Invoke(UserId, isSelected,this);
            }
        }
        public bool IsPerson { get; set; }
        public bool IsActive { get => isActive; set { isActive = value; OnPropertyChanged("IsActive"); } }

        public Action<string,bool, Microsoft365UserOption> SelectionChanged;

        public Microsoft365UserOption(string initials, string name, bool isSelected, bool isPerson)
        {
            Initials = initials;
            Name = name;
            this.isSelected = isSelected;
            IsPerson = isPerson;
        }

    }

    /// <summary>
    /// Plain properties that never raise change notifications, so later edits do not reach bound
    /// controls.
    /// </summary>
    public class UserModel : ViewModelBase
    {
        public string UserName { get; set; }
        public string UserId { get; set; }
        public bool IsSelected { get; set; }
    }
    /// <summary>
    /// Lists every stored backup job with its scheduler state and counts how many are running.
    /// Start, stop and remove act on the job id passed as the command parameter. Start and stop
    /// fall back to the last row chosen through SelectRow or OpenBackupHistory when that parameter
    /// is empty.
    /// </summary>
    public class MonitoringViewModel : ViewModelBase
    {
        private readonly ShellViewModel _shell;
        /// <summary>
        /// Holds the last non-empty id from SelectRow or OpenBackupHistory. It is the fallback
        /// target for start and stop.
        /// </summary>
        public string JobidTask;
        private readonly Action _navigateToMonitoring;
        private DispatcherTimer _timer;
        private LocalOprations.XmlUserMappingService objMappingService = new LocalOprations.XmlUserMappingService();

        public ICommand BackupHistoryCommand { get; set; }

        public ObservableCollection<BackupItem> BackupItems { get; set; }
        /// <summary>
        /// Static, so all instances share it. Every Initialize resets it to zero and recounts, so
        /// the latest refresh from any instance decides its value.
        /// </summary>
        public static int countRunning { get; set; }

        // Bound to: Command="{Binding StartCommand}" CommandParameter="{Binding BackupName}"
        public ICommand StartCommand { get; set; }

        public ICommand StopCommand { get; set; }

        public ICommand RemoveJob { get; set; }
        // Bound to: Command="{Binding SelectRowCommand}" CommandParameter="{Binding}"
        public ICommand SelectRowCommand { get; set; }

        public ICommand backJobPage { get; set; }

        /// <summary>
        /// The list is loaded once right away, then the timer keeps reloading it.
        /// </summary>
        public MonitoringViewModel(ShellViewModel shell)
        {
            _shell = shell;
            BackupItems = new ObservableCollection<BackupItem>
            {
            };
            SelectRowCommand = new RelayCommand<string>(SelectRow);
            StartCommand = new RelayCommand<string>(start);
            StopCommand = new RelayCommand<string>(stop);
            RemoveJob = new RelayCommand<string>(RemoveJobfromlist);
            backJobPage = new RelayCommand(backJob);
            BackupHistoryCommand = new RelayCommand<string>(OpenBackupHistory);
            Initialize();
            SetupTimer();
        }
        public void backJob()
        {
            _navigateToMonitoring?.Invoke();
        }
        public void RemoveJobfromlist(string Jobid) 
        {
            // The job is removed from local storage first. If no scheduler task is found, only the
            // stored job disappears.
            LocalOprations.XmlJobStorageService jobs = new LocalOprations.XmlJobStorageService();
            jobs.Remove(Jobid);
            using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
            {
                // Passing true makes the search cover subfolders as well as the root task folder.
                var task = ts.FindTask(Jobid, true); 

                if (task != null)
                {
                    // The job's task, registered under its id, is deleted from the folder it was
                    // found in.
                    task.Folder.DeleteTask(Jobid, exceptionOnNotExists: true);
                }
            }
            // Rebuilding the list right away removes the deleted row without waiting for the next
            // timer tick.
            Initialize();
        }
        /// <summary>
        /// An empty id is ignored. Otherwise the id is remembered and the shell opens the detail
        /// view for it.
        /// </summary>
        private void OpenBackupHistory(string jobId)
        {
            if (string.IsNullOrEmpty(jobId)) return;
            JobidTask = jobId;
            _shell.ShowMonitoringDetail(this.JobidTask, ""); // Use ViewModel as data context

        }
        public void SelectRow(string jobId)
        {
            if (!string.IsNullOrEmpty(jobId))
            {
                JobidTask = jobId;
            }
        }

        public void start(string jobId)
        {
            // For example, start("") after SelectRow("J1") runs J1. If both ids are empty, nothing
            // happens.
            string targetJobId = !string.IsNullOrEmpty(jobId) ? jobId : JobidTask;

            if (!string.IsNullOrEmpty(targetJobId))
            {
                using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    var task = ts.FindTask(targetJobId, true);

                    // No status is written when the task is not found, so a job without a
                    // scheduler task is never marked Running.
                    if (task != null)
                    {
                        // Running is written before task.Run, as the detail's Start does.
                        new LocalOprations.XmlExecutionStatusService().Update(targetJobId, new CommonAPI.ExecutionStatus { JobId = targetJobId, Status = CommonAPI.StatusEnum.Running });
                        task.Run();
                    }
                }
            }


        }
        /// <summary>
        /// Asks for confirmation, then stops the scheduler task only if it is currently Running. No
        /// execution status record is written here.
        /// </summary>
        public void stop(string jobId)
        {
            string targetJobId = !string.IsNullOrEmpty(jobId) ? jobId : JobidTask;

            if (!string.IsNullOrEmpty(targetJobId))
            {

                if (System.Windows.MessageBox.Show("Do you want to Stop Job?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                    {
                        var task = ts.FindTask(targetJobId, true);

                        if (task != null)
                        {
                            if (task.State == Microsoft.Win32.TaskScheduler.TaskState.Running)
                            {
                                task.Stop();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher thread, so Initialize can rebuild the bound
        /// collection directly.
        /// </summary>
        private void SetupTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(10); // Call every 10 seconds
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // This will automatically fire every 10 seconds while the ViewModel is active
            Initialize();
        }
        public TaskState TaskState { get; set; }
        /// <summary>
        /// Rebuilds BackupItems from scratch on every call. The list is cleared before the null
        /// check, so a null job list leaves it empty. Each job opens its own TaskService. An
        /// exception while handling one job skips only that job's row.
        /// </summary>
        public void Initialize()
        {
            countRunning = 0;
            LocalOprations.XmlJobStorageService objservice = new LocalOprations.XmlJobStorageService();
            List<CommonAPI.Job> joblist = objservice.GetJobs();
            BackupItems.Clear();
            if (joblist == null)
            {
                return;
            }

            foreach (var job in joblist)
            {
                try
                {
                    DateTime? dtCreated = null;
                    DateTime? dtLastRun = null;
                    // Resetting this for each job keeps a job with no scheduler task from showing
                    // the previous job's state. Such a job shows Unknown.
                    TaskState = TaskState.Unknown;
                    using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                    {
                        var task = ts.FindTask(job.Id, true);

                        if (task != null)
                        {
                            dtCreated = task.Definition.RegistrationInfo.Date;
                            // The scheduler reports a task that never ran with a placeholder
                            // date rather than null.
                            TaskState = task.State;
                            dtLastRun = task.LastRunTime;
                        }
                    }
                    // Only Running counts. Paused jobs are counted as long as their scheduler task
                    // is still running.
                    if (TaskState == Microsoft.Win32.TaskScheduler.TaskState.Running)
                        countRunning++;
                    DateTime? dtTime = null;
                    // These last-run values are treated as "never ran" and shown as "N/A". A job
                    // with no task keeps null, which also fails none of these tests and so
                    // displays "N/A".
                    if (dtLastRun != DateTime.MaxValue && dtLastRun != new DateTime(1999,12,31) && dtLastRun != new DateTime(1999, 11, 30))
                    {
                         
                        dtTime = dtLastRun;
                    }


                    BackupItems.Add(new BackupItem
                    {
                        backid = job.Id,
                        BackupName = job.Name,
                        Created = dtCreated?.ToString("g") ?? "N/A",
                        LastRun = dtTime?.ToString("g") ?? "N/A",
                        OnlyGet = "Ready",
                        Status = job.ScheduleStatus == "Paused" ? "Paused":TaskState.ToString(),
                    });
                }
                catch (Exception ex)
                {
                    continue;
                }

            }
            return;
        }
    }
    /// <summary>
    /// One monitoring row. Rows are replaced, never edited, on each refresh, so the properties need
    /// no change notifications.
    /// </summary>
    public class BackupItem : ViewModelBase
    {
        public string BackupName { get; set; }
        public string LastRun { get; set; }
        public string backid { get; set; }
        public string Created { get; set; }
        public string OnlyGet { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// Detail view for one job. A 5-second timer reloads its file progress and per-user items.
    /// IsJobstop and IsPaused hide progress rows and override the displayed statuses. Start, Pause
    /// and Stop write an execution status record first, then update those flags.
    /// </summary>
    public class MonitoringDetailViewModel : ViewModelBase
    {
        private string jobId;
        /// <summary>
        /// The paused jobs are static, so a job's pause survives navigating away and back. A new
        /// instance starts with IsJobRunning set to the opposite of its own job's pause.
        /// </summary>
        private static readonly HashSet<string> _pausedJobs = new HashSet<string>();
        private bool _isJobRunning;
        private bool _isJobStop;

        private readonly Action _navigateToMonitoring;
        private DispatcherTimer _timer;
        public string JobId
        {
            get => jobId;
            set
            {
                jobId = value;
                OnPropertyChanged(nameof(JobId));
            }
        }
        public bool IsJobstop
        {
            get => _isJobStop;
            set
            {
                _isJobStop = value;
                OnPropertyChanged(nameof(IsJobstop));
            }
        }        // Pause/Resume state
        /// <summary>
        /// Membership of this job's id in the shared static set. The setter also raises
        /// PauseButtonText, because that text is derived from this value.
        /// </summary>
        public bool IsPaused
        {
            get => _pausedJobs.Contains(jobId);
            set
            {
                if (value) _pausedJobs.Add(jobId); else _pausedJobs.Remove(jobId);
                OnPropertyChanged(nameof(IsPaused));
                OnPropertyChanged(nameof(PauseButtonText));
            }
        }
        public string PauseButtonText => IsPaused ? "Resume" : "Pause";


        /// <summary>
        /// Set by Start, Pause and Stop, and also by ReadJobdetail from the scheduler state and
        /// from item statuses.
        /// </summary>
        public bool IsJobRunning
        {
            get => _isJobRunning;
            set
            {
                _isJobRunning = value;
                OnPropertyChanged(nameof(IsJobRunning));
            }
        }

        // Commands
        public ICommand StartCommand { get; set; }
        public ICommand StopCommand { get; set; }
        public ICommand PauseCommand { get; set; }
        public ICommand backJobPage { get; set; }

        public TaskState TaskState { get; set; }

        public ObservableCollection<Jobdetail> Backjobdetail { get; set; } = new ObservableCollection<Jobdetail>();

        public ObservableCollection<Backups> backitem { get; set; } = new ObservableCollection<Backups>();

        public ObservableCollection<Jobdetail> backitemAv { get; set; } = new ObservableCollection<Jobdetail>();
        public ObservableCollection<string> JobidDisplay { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<string> StatusDisplay { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// IsJobRunning starts as the opposite of the shared pause state. The ReadJobdetail call
        /// that follows may then overwrite it from the scheduler state, before the commands and the
        /// timer are set up.
        /// </summary>
        public MonitoringDetailViewModel(string jobId,string error,Action navigateToMonitoring)
        {
            this.JobId = jobId;
            _navigateToMonitoring = navigateToMonitoring;
            // Initialize

            IsJobstop = false;
            IsJobRunning = !IsPaused;
            // Load job data
            ReadJobdetail(jobId);

            // Initialize commands
            StartCommand = new RelayCommand(Start);
            StopCommand = new RelayCommand(Stop);
            backJobPage = new RelayCommand(backJob);
            PauseCommand = new RelayCommand(Pause);
            SetupTimer();
        }
        /// <summary>
        /// The timer is stopped first, so the screen being left stops polling files.
        /// </summary>
        public void backJob()
        {
            _timer?.Stop();
            _navigateToMonitoring?.Invoke();
        }
        private void SetupTimer()
        {
            // Prevents a second timer, which would double the polling.
            if (_timer != null)
                return;

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(5); // Call every 5 seconds
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // This will automatically fire every 5 seconds while the ViewModel is active
            Progress(JobId);
            // Progress is refreshed first and details second. Both read the current JobId.
            ReadJobdetail(jobId);
        }

        // Method to start the job
        public void Start()
        {
            // Writes Running and runs the task only when the scheduler knows the job, then clears
            // the stop and pause flags. Details are reloaded even when the task is missing.
            using (var ts = new TaskService())
            {
                var task = ts.FindTask(jobId, true);

                if (task != null)
                {
  
                    // Create and save the CommonAPI status object
                    var statusholder = new CommonAPI.ExecutionStatus
                    {
                        JobId = jobId,
                        Status = CommonAPI.StatusEnum.Running,

                    };
                    LocalOprations.XmlExecutionStatusService objstatus = new LocalOprations.XmlExecutionStatusService();
                    objstatus.Update(jobId, statusholder);

                    task.Run();

                    IsJobstop = false;
                    // Update UI state after starting the job
                    IsPaused = false;
                    this.IsJobRunning = true;

                }
            }
            ReadJobdetail(JobId);
        }

        // Method to pause the job
        public void Pause()
        {
            // Toggles between pause and resume, each after a confirmation. Only the status record
            // and the local flags change, since the scheduler task is neither run nor stopped
            // here. Declining the prompt changes nothing, but details are still reloaded.
            if (IsPaused)
            {
                if (System.Windows.MessageBox.Show("Do you want to Resume your job?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {

                    var prevCurrentStatus = new CommonAPI.ExecutionStatus
                    {
                        JobId = jobId,
                        Status = CommonAPI.StatusEnum.Running
                    };
                    LocalOprations.XmlExecutionStatusService objstatus = new LocalOprations.XmlExecutionStatusService();
                    // Overwrites the node with the pre-save status
                    objstatus.Update(JobId, prevCurrentStatus);
                    IsPaused = false;
                    IsJobRunning = true;
                    IsJobstop = false;
                }
            }
            else
            {
                if (System.Windows.MessageBox.Show("Do you want to Pause your job?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    var statusholder = new CommonAPI.ExecutionStatus
                    {
                        JobId = JobId,
                        Status = CommonAPI.StatusEnum.Paused
                    };
                    LocalOprations.XmlExecutionStatusService objstatus = new LocalOprations.XmlExecutionStatusService();

                    // Overwrites the Statu node in local file space
                    objstatus.Update(JobId, statusholder);
                    IsPaused = true;
                    IsJobRunning = false;
                }

            }
            ReadJobdetail(JobId);
        }

        // Method to stop the job
        public void Stop()
        {
            // Records Stop and sets the flags that hide progress and stop ReadJobdetail from
            // following the scheduler. The scheduler task itself is not stopped here.
            if (System.Windows.MessageBox.Show("Do you want to Stop Job?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {

                var statusholder = new CommonAPI.ExecutionStatus
                {
                    JobId = JobId,
                    Status = CommonAPI.StatusEnum.Stop
                };
                LocalOprations.XmlExecutionStatusService objstatus = new LocalOprations.XmlExecutionStatusService();
                objstatus.Update(JobId, statusholder);

                // Update UI state after stopping the job
                this.IsJobstop = true;
                this.IsJobRunning = false;

                IsPaused = false;
            }
            ReadJobdetail(JobId);
        }
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB. For example, 1536
        /// gives "1.50 KB", 5 gives "5.00 Bytes", and anything past TB stays in TB. Negative input
        /// stays in Bytes.
        /// </summary>
        private string FormatBytes(long bytes)
        {
            string[] suffix = { "Bytes", "KB", "MB", "GB", "TB" };
            int counter = 0;
            double number = bytes;

            while (number >= 1024 && counter < suffix.Length - 1)
            {
                number /= 1024;
                counter++;
            }
            return $"{number:F2} {suffix[counter]}";
        }
        public void Progress(string name)
        {

            try
            {
                LocalOprations.XmlFileProgressService objxml = new LocalOprations.XmlFileProgressService();
                // Clear the collection to avoid duplicates
                List<CommonAPI.FileProgressStatus> objprog = objxml.Read(this.JobId);
                backitem.Clear();

                if (objprog == null)
                {
                    return;
                }
                foreach (var progress in objprog)
                {
                    // While the job is paused or stopped, the list stays empty even though
                    // progress records exist.
                    if (!IsPaused && !IsJobstop) // Only add if job is running
                    {
                        // The sizes arrive as text. A non-numeric value throws, which ends the
                        // loop and keeps only the rows already added. A null string converts to 0.
                        long p = Convert.ToInt64(progress.UploadedBytes);
                        long s = Convert.ToInt64(progress.FileSize);
                        string uploadRead = FormatBytes(p);
                        string sizeRead = FormatBytes(s);

                        backitem.Add(new Backups
                        {
                            SourcePath = progress.SourcePath,
                            DestinationPath = progress.DestinationPath,
                            FileName = !string.IsNullOrEmpty(progress.FileName) ? progress.FileName : progress.FileId,
                            Status = progress.Status,
                            TotalSize = string.IsNullOrEmpty(progress.FileName) ? progress.FileSize : sizeRead,
                            Progress = string.IsNullOrEmpty(progress.FileName) ? progress.UploadedBytes : uploadRead
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle file read errors gracefully
                return;
            }
            return;
        }

        /// <summary>
        /// Records the job id in JobidDisplay once, then rebuilds Backjobdetail from the user
        /// mapping file. An empty or null item list returns before the scheduler is queried, so
        /// TaskState and IsJobRunning keep their old values.
        /// </summary>
        public void ReadJobdetail(string jobId)
        {
            try
            {
                LocalOprations.XmlUserMappingService objxml = new LocalOprations.XmlUserMappingService();
                List<CommonAPI.Items> items = objxml.Read(jobId);
                if (!JobidDisplay.Contains(jobId))
                    JobidDisplay.Add(jobId);

                Backjobdetail.Clear();

                if (items == null || items.Count == 0)
                    return;

                using (var ts = new TaskService())
                {
                    var task = ts.FindTask(jobId, true);
                    if (task != null)
                    {
                        TaskState = task.State;

                        // The scheduler decides IsJobRunning only while the job is neither stopped
                        // nor paused, and only for the Ready, Disabled and Running states.
                        if (!IsJobstop && !IsPaused)
                        {
                            if (TaskState == TaskState.Ready || TaskState == TaskState.Disabled)
                            {
                                IsJobRunning = false;
                            }
                            else if (TaskState == TaskState.Running)
                            {
                                IsJobRunning = true;
                            }
                        }
                    }
                }

                // This is computed before the loop rewrites any item to Stopped. It compares enum
                // names, so only the Fail value matches.
                bool anyFailed = items.Any(v => v.Status.ToString() == "Fail");

                foreach (var item in items)
                {
                    // File-level selections are labelled Selective. Everything else is labelled
                    // Full.
                    string backtype = item.IsFile ? "Selective" : "Full";

                    // Handle dynamic display override for idle system downs
                    if (TaskState == TaskState.Ready || TaskState == TaskState.Disabled)
                    {
                        // While the scheduler task is idle or disabled, any item not Done, Skip or
                        // Fail is shown as Stopped. This change is made on the loaded item object
                        // itself.
                        if (item.Status != CommonAPI.StatusEnum.Done && item.Status != CommonAPI.StatusEnum.Skip && item.Status != CommonAPI.StatusEnum.Fail)
                            item.Status = CommonAPI.StatusEnum.Stopped;
                    }

                    // Safe parse status string compliant to enum structure
                    if (!Enum.TryParse<StatusEnum>(item.Status.ToString(), out StatusEnum getstatus))
                    {
                        getstatus = StatusEnum.Stopped;
                    }

                    CommonAPI.StatusEnum statusforclass = item.Status;
                    // A paused job shows every row as Paused. The Stopped check that follows still
                    // wins for items already marked Stopped.
                    if (IsPaused)
                    {
                        getstatus = StatusEnum.Paused;
                        statusforclass = CommonAPI.StatusEnum.Paused;
                    }

                    // Any Stopped item marks the whole job as not running. For example, with the
                    // task Ready, a Running item is rewritten to Stopped above and lands here, so
                    // the row shows Stopped and IsJobRunning becomes false.
                    if (item.Status == CommonAPI.StatusEnum.Stopped)
                    {
                        statusforclass = CommonAPI.StatusEnum.Stopped;
                        getstatus = StatusEnum.Stopped;
                        IsJobRunning = false;
                        _isJobRunning = false;
                    }

                    // Overwrites the parent job record visually if any single user failed or is not started
                    if (anyFailed && !IsPaused && !IsJobstop)
                    {
                        // If at least one value has failed, everyone else overrides to Pending as requested
                        statusforclass = CommonAPI.StatusEnum.Running;
                    }
                    // Cleared on every pass, so after the loop backitemAv holds one summary entry,
                    // built from the last item's job-level status.
                    backitemAv.Clear();

                    backitemAv.Add(
                     new Jobdetail
                     {
                         jobName = this.JobId,
                         status = statusforclass 
                     });
                    // Final Layout Push to List Visual Data Context
                    Backjobdetail.Add(new Jobdetail
                    {
                        jobName = item.Name,
                        type = item.Type,
                        BackType = backtype,
                        status = getstatus,
                        Remarks = item.Remark
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the rebuild, leaving Backjobdetail holding whatever rows were
                // added before it.
                return;
            }
        }
    }
    /// <summary>
    /// Display row used both for per-user items in Backjobdetail and for the job summary in
    /// backitemAv.
    /// </summary>
    public class Jobdetail
    {
        public string jobName { get; set; }
        public string type { get; set; }
        public string BackType { get; set; }
        public StatusEnum status { get; set; }
        public string Remarks { get; set; }
    }
    /// <summary>
    /// Progress row whose sizes are display strings, either formatted by FormatBytes or copied raw.
    /// </summary>
    public class Backups
    {
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string Progress { get; set; }

        public string FileName { get; set; }

        public string TotalSize { get; set; }
        public string Status { get; set; }

        internal StatusEnum status;
    }

    public class MigrationDetail
    {
        public string jobId { get; set; }
    }
    /// <summary>
    /// Command with no parameter. It ignores the command parameter, and CanExecute is true when no
    /// predicate was given. CanExecuteChanged fires only when RaiseCanExecuteChanged is called.
    /// </summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Command that passes its parameter to the delegate after a cast to T. A null parameter
    /// reaches a reference-type T as null, while a parameter of another type makes the cast throw.
    /// </summary>
    public sealed class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke((T)parameter) ?? true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
