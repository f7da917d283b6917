/*
 * Holds the view models for the backup wizard's steps, along with the small option classes their
 * lists bind to. The source step and the options step keep a single selection in each list by
 * looping over it and comparing references, and they report choices through change notifications
 * or a callback. When the job is saved, the options step builds a ScheduleData from its fields and
 * turns it into a Task Scheduler trigger. It then reads the shared CJobConfig.jobDetails, stores
 * the job and its credentials, and sorts the selected mailbox, OneDrive and site items into full
 * and selective lists that are written as mapping files. Finally it either registers and runs a
 * task at once or registers a task that uses the trigger.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using CommonAPI;
using LocalOprations;
using Microsoft.Win32.TaskScheduler;
using Trigger = Microsoft.Win32.TaskScheduler.Trigger;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solrevo.Office365Backup.ViewModels;

public sealed class BackupOptionsStepViewModel : ViewModelBase
{
    /// <summary>
    /// Shared job draft owned by the wizard; only the StartDate and IsAllDay setters write into it.
    /// </summary>
    private readonly CreateBackupJobDraft draft;
    private bool isAllDay;
    private DateTime? endDate = null;
    private DateTime startDate = DateTime.Today;
    private TimeSpan startTime = TimeSpan.FromHours(1);
    private TimeSpan endTime = TimeSpan.FromHours(17);
    private bool hasNoEndDate = true;
    private Job obj;
    /// <summary>
    /// Starts as the job held in CJobConfig.jobDetails when this step is built; SaveBackupJob reads
    /// it again just before saving, so the saved job is whatever the shared config holds at that
    /// moment.
    /// </summary>
    private Job m_objMainJob = CJobConfig.jobDetails;




    /// <summary>
    /// One-Time starts selected. The titles are compared as strings by the Is*Schedule flags and
    /// GetScheduleType, so changing a title here changes which schedule type gets built.
    /// </summary>
    public ObservableCollection<ScheduleOption> SchedulePatterns { get; } = new()
    {
        new ScheduleOption("One-Time", true),
        new ScheduleOption("Daily"),
        new ScheduleOption("Weekly"),
        new ScheduleOption("Monthly")
    };

    /// <summary>
    /// Immediate starts selected, and IsImmediateMode decides whether CreateJob runs the task now
    /// or schedules it.
    /// </summary>
    public ObservableCollection<ScheduleOption> RunModes { get; } =
    [
        new("Immediate", true),
        new("Schedule")
    ];

    /// <summary>
    /// Each title must match a DayOfWeek enum name, because BuildScheduleData parses the titles
    /// with Enum.TryParse; a title that does not parse is dropped silently. No day starts selected.
    /// </summary>
    public ObservableCollection<ScheduleDayOption> WeekDays { get; } =
    [
        new("Sunday"),
        new("Monday"),
        new("Tuesday"),
        new("Wednesday"),
        new("Thursday"),
        new("Friday"),
        new("Saturday")
    ];

    /// <summary>
    /// PST starts selected; SelectMailboxFormatCommand keeps exactly one entry selected.
    /// </summary>
    public ObservableCollection<OutputFormatOption> MailboxFormats { get; } =
    [
        new("PST", true),
        new("EML"),
        new("MSG"),
        new("PDF")
    ];

    public ObservableCollection<OutputFormatOption> FileFormats { get; } =
    [
        new("Original Files", true),
        new("ZIP")
    ];

    /// <summary>
    /// Both values are kept as raw text from the input boxes. BuildScheduleData parses them and
    /// falls back to 1 when the text is not an integer, so "3" gives 3 and "abc" gives 1, while "0"
    /// or "-2" pass through unchanged.
    /// </summary>
    private string repeatEveryDays = "1";
    private string monthlyDay = "1";
    /// <summary>
    /// Converts the ScheduleData built in BuildScheduleData into the Task Scheduler trigger used by
    /// the schedule path.
    /// </summary>
    private readonly SchedulerService _schedulerService = new();


    /// <summary>
    /// Both format commands share SelectFormat and differ only in which list they pass, so mailbox
    /// and file formats are selected independently.
    /// </summary>
    public BackupOptionsStepViewModel(CreateBackupJobDraft draft)
    {
        this.draft = draft;
        SelectSchedulePatternCommand = new RelayCommand<ScheduleOption>(SelectSchedulePattern);
        SelectRunModeCommand = new RelayCommand<ScheduleOption>(SelectRunMode);
        SelectMailboxFormatCommand = new RelayCommand<OutputFormatOption>(x => SelectFormat(MailboxFormats, x));
        SelectFileFormatCommand = new RelayCommand<OutputFormatOption>(x => SelectFormat(FileFormats, x));
    }

    /// <summary>
    /// Takes the first selected entry's title, or "One-Time" when none is selected, so a cleared
    /// list behaves like a one-time schedule.
    /// </summary>
    public string SelectedSchedulePattern =>
        SchedulePatterns.FirstOrDefault(x => x.IsSelected)?.Title ?? "One-Time";

    public string SelectedRunMode =>
        RunModes.FirstOrDefault(x => x.IsSelected)?.Title ?? "Immediate";

    /// <summary>
    /// These flags have no setters, so the view only sees changes through the notifications raised
    /// in SelectRunMode.
    /// </summary>
    public bool IsImmediateMode => SelectedRunMode == "Immediate";
    public bool IsScheduleMode => SelectedRunMode == "Schedule";
    public bool IsSchedulerVisible => IsScheduleMode;

    public bool IsOneTimeSchedule => SelectedSchedulePattern == "One-Time";
    public bool IsDailySchedule => SelectedSchedulePattern == "Daily";
    public bool IsWeeklySchedule => SelectedSchedulePattern == "Weekly";
    public bool IsMonthlySchedule => SelectedSchedulePattern == "Monthly";

    public DateTime? EndDate
    {
        get => endDate;
        set
        {

            endDate = value;
            OnPropertyChanged(nameof(EndDate));
        }
    }

    /// <summary>
    /// Also copies the value into the draft as a string in the current culture's default date-time
    /// format, which includes a midnight time part.
    /// </summary>
    public DateTime StartDate
    {
        get => startDate;
        set
        {
            startDate = value;
            draft.StartDate = startDate.ToString();
            OnPropertyChanged(nameof(StartDate));
        }
    }

    public TimeSpan StartTime
    {
        get => startTime;
        set
        {
            startTime = value;
            OnPropertyChanged(nameof(StartTime));
        }
    }

    public string SelectedStartTimeText
    {
        get
        {
            var dateTime = DateTime.Today.Add(startTime);
            // Only the time of day is used. The format is 12-hour, so a 1-hour start shows as
            // "01:00 AM". It is written in the invariant culture the setter parses.
            return dateTime.ToString("hh:mm tt", CultureInfo.InvariantCulture);
        }

        set
        {
            // Only the exact invariant "hh:mm tt" form parses: "02:30 PM" sets 14:30, while "2:30
            // PM" or "14:30" leave startTime unchanged.
            if (DateTime.TryParseExact(
                value,
                "hh:mm tt",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsedTime))
            {
                startTime = parsedTime.TimeOfDay;
                OnPropertyChanged(nameof(StartTime));
            }

            // Raised even when parsing fails, so the view reads the getter again and shows the
            // previous valid time instead of the rejected text.
            OnPropertyChanged(nameof(SelectedStartTimeText));
        }
    }

    public TimeSpan EndTime
    {
        get => endTime;
        set
        {
            endTime = value;
            OnPropertyChanged(nameof(EndTime));
        }
    }

    /// <summary>
    /// Setting true writes "all" into the draft's ActiveDays; setting false leaves the draft's
    /// value as it was.
    /// </summary>
    public bool IsAllDay
    {
        get => isAllDay;
        set
        {
            isAllDay = value;
            if (isAllDay)
                draft.ActiveDays = "all";
            OnPropertyChanged(nameof(IsAllDay));
        }
    }

    /// <summary>
    /// Checking the box clears EndDate. Unchecking it sets EndDate to one month from today, and
    /// AddMonths clamps the day, so the 31st followed by a 30-day month gives the 30th.
    /// </summary>
    public bool HasNoEndDate
    {
        get => hasNoEndDate;
        set
        {
            hasNoEndDate = value;

            if (hasNoEndDate)
            {
                EndDate = null;
            }

            else
            {
                EndDate = DateTime.Today.AddMonths(1);
            }

            OnPropertyChanged(nameof(EndDate));
        }
    }

    public string RepeatEveryDays
    {
        get => repeatEveryDays;
        set
        {
            repeatEveryDays = value;
            OnPropertyChanged(nameof(RepeatEveryDays));
        }
    }

    public string MonthlyDay
    {
        get => monthlyDay;
        set
        {
            monthlyDay = value;
            OnPropertyChanged(nameof(MonthlyDay));
        }
    }

    public ICommand SelectSchedulePatternCommand { get; }
    public ICommand SelectRunModeCommand { get; }
    public ICommand SelectMailboxFormatCommand { get; }
    public ICommand SelectFileFormatCommand { get; }

    /// <summary>
    /// The reference comparison leaves exactly the passed entry selected. A null argument is
    /// ignored. An entry that is not in the list clears every pattern, and SelectedSchedulePattern
    /// then falls back to "One-Time".
    /// </summary>
    private void SelectSchedulePattern(ScheduleOption? selectedPattern)
    {
        if (selectedPattern is null)
        {
            return;
        }

        foreach (var pattern in SchedulePatterns)
        {
            pattern.IsSelected = ReferenceEquals(pattern, selectedPattern);
        }

        RefreshScheduleProperties();
    }

    /// <summary>
    /// Uses the same single-select loop as the patterns, then notifies every run-mode flag so the
    /// scheduler panel shows or hides.
    /// </summary>
    private void SelectRunMode(ScheduleOption? selectedMode)
    {
        if (selectedMode is null)
        {
            return;
        }

        foreach (var mode in RunModes)
        {
            mode.IsSelected = ReferenceEquals(mode, selectedMode);
        }

        OnPropertyChanged(nameof(SelectedRunMode));
        OnPropertyChanged(nameof(IsImmediateMode));
        OnPropertyChanged(nameof(IsScheduleMode));
        OnPropertyChanged(nameof(IsSchedulerVisible));
    }

    /// <summary>
    /// Static because no derived property depends on the chosen format; each option raises its own
    /// IsSelected change.
    /// </summary>
    private static void SelectFormat(ObservableCollection<OutputFormatOption> formats, OutputFormatOption? selectedFormat)
    {
        if (selectedFormat is null)
        {
            return;
        }

        foreach (var format in formats)
        {
            format.IsSelected = ReferenceEquals(format, selectedFormat);
        }
    }

    /// <summary>
    /// Every flag derived from the pattern must be renotified here, since none of them has a setter
    /// that would raise its own change.
    /// </summary>
    private void RefreshScheduleProperties()
    {
        OnPropertyChanged(nameof(SelectedSchedulePattern));
        OnPropertyChanged(nameof(IsOneTimeSchedule));
        OnPropertyChanged(nameof(IsDailySchedule));
        OnPropertyChanged(nameof(IsWeeklySchedule));
        OnPropertyChanged(nameof(IsMonthlySchedule));
    }
    /// <summary>
    /// The start combines the date part of StartDate with StartTime, so a start date at any hour
    /// plus a 01:00 start time gives 01:00 on that day. ExpireDateTime is null whenever
    /// HasNoEndDate is set, even if EndDate holds a value. DaysInterval is parsed for every
    /// schedule type, and WeeklyInterval is fixed at 1.
    /// </summary>
    private ScheduleData BuildScheduleData()
    {
        var scheduleData = new ScheduleData
        {
            StartDateTime = StartDate.Date + StartTime,
            ExpireDateTime = HasNoEndDate ? null : EndDate,
            DaysInterval = int.TryParse(RepeatEveryDays, out var repeatDays) ? repeatDays : 1,
            WeeklyInterval = 1,
            ScheduleType = GetScheduleType()
        };

        // Only the days the user ticked are added. If none is ticked, the weekly schedule goes out
        // with an empty day list.
        if (scheduleData.ScheduleType == ScheduleType.Weekly)
        {
            foreach (var day in WeekDays.Where(w => w.IsSelected))
            {
                if (Enum.TryParse(day.Title, out DayOfWeek dayOfWeek))
                {
                    scheduleData.SelectedWeekDays.Add(dayOfWeek);
                }
            }
        }

        // For schedule types other than monthly, MonthlyDay keeps the int default of 0.
        if (scheduleData.ScheduleType == ScheduleType.Monthly)
        {
            scheduleData.MonthlyDay = int.TryParse(MonthlyDay, out var monthlyDay) ? monthlyDay : 1;
        }

        return scheduleData;
    }

    /// <summary>
    /// Maps the selected title onto the enum by exact string match; any other title, including the
    /// "One-Time" fallback, becomes OneTime.
    /// </summary>
    private ScheduleType GetScheduleType()
    {
        return SelectedSchedulePattern switch
        {
            "Daily" => ScheduleType.Daily,
            "Weekly" => ScheduleType.Weekly,
            "Monthly" => ScheduleType.Monthly,
            _ => ScheduleType.OneTime
        };
    }

    /// <summary>
    /// Only forwards to SaveBackupJob, so both entry points save and register the job the same way.
    /// </summary>
    public void Trigger()
    {
        SaveBackupJob();
    }

    /// <summary>
    /// The order matters: the trigger is built from the current step fields before the job is read
    /// again from the shared config and handed to CreateJob. maxTime stays null, so no execution
    /// time limit is set on the scheduled task.
    /// </summary>
    public void SaveBackupJob()
    {
        var scheduleData = BuildScheduleData();
        var jobTrigger = _schedulerService.CreateTrigger(scheduleData);
        TimeSpan? maxTime = null;

        m_objMainJob = CJobConfig.jobDetails;
        CreateJob(jobTrigger, maxTime);

    }

    /// <summary>
    /// Everything runs inside one outer catch. If a step fails, files written by earlier steps stay
    /// written, later steps are skipped and the error goes on to the caller.
    /// </summary>
    private void CreateJob(Trigger? jobTrigger = null, TimeSpan? maxTime = null)
    {

        try

        {
            // The job definition and its source credentials are stored first, both keyed by the
            // job Id, before any item lists are built.
            XmlJobStorageService xmlJobStorageService = new XmlJobStorageService();
            XmlJobCredentialStorageService xmlJobCredentialStorageService = new XmlJobCredentialStorageService();
            xmlJobStorageService.SaveJob(m_objMainJob);
            xmlJobCredentialStorageService.SaveCredentials(m_objMainJob.Id, CJobConfig.jobDetails.SourceCredential);

            // FullBackupItems collects whole-item entries from all three sources. Each selective
            // list collects items that carry Paths.
            List<Items> FullBackupItems = new List<Items>();
            List<Items> MailboxSelectiveItems = new List<Items>();
            List<Items> OneDriveSelectiveItems = new List<Items>();
            List<Items> SharepointSelectiveItems = new List<Items>();

            {
                try
                {
                    // When OneDriveBackupBool is false, every selected OneDrive entry goes to the
                    // full list, tagged as OneDrive. Entries are only added when
                    // isOneDriveSelected is true. OrderBy on IsFile == true is a stable sort that
                    // puts entries not marked as files first.
                    if (!CJobConfig.jobDetails.OneDriveBackupBool)
                    {
                        List<Items> filesList = m_objMainJob.OneDriveUsersList.Where(p => p.isSelected).OrderBy(p => p.IsFile == true).ToList();

                        if (m_objMainJob.isOneDriveSelected == true)
                        {
                            for (int fileIndex = 0; fileIndex < filesList.Count; fileIndex++)
                            {
                                try
                                {
                                    filesList[fileIndex].Type = TypeEnum.OneDrive.ToString();
                                    FullBackupItems.Add(filesList[fileIndex]);
                                }
                                catch { }
                            }
                        }

                    }
                    else
                    {


                        // When OneDriveBackupBool is true, an entry with null Paths is marked
                        // IsFile and goes to the full list, and an entry with Paths goes to the
                        // OneDrive selective list.
                        List<Items> filesList = m_objMainJob.OneDriveUsersList.Where(p => p.isSelected).OrderBy(p => p.IsFile == true).ToList();


                        if (m_objMainJob.isOneDriveSelected == true)
                        {
                            for (int fileIndex = 0; fileIndex < filesList.Count; fileIndex++)
                            {
                                if (filesList[fileIndex].Paths == null || (filesList[fileIndex].Paths == null))
                                {
                                    filesList[fileIndex].Type = TypeEnum.OneDrive.ToString();
                                    filesList[fileIndex].IsFile = true;
                                    FullBackupItems.Add(filesList[fileIndex]);

                                }
                                else
                                {

                                    try
                                    {
                                        filesList[fileIndex].Type = TypeEnum.OneDrive.ToString();
                                        OneDriveSelectiveItems.Add(filesList[fileIndex]);
                                    }
                                    catch { }
                                }
                            }

                        }
                    }
                }
                catch { }
                // Each source sits in its own try block, so an exception while sorting one source
                // abandons only the rest of that source, and the other sources are still
                // collected.
                try
                {
                    // MailselectiveBackup picks the mailbox branch in the same way
                    // OneDriveBackupBool does for OneDrive: the whole selection goes to the full
                    // list, or it is split by whether Paths is null.
                    if (!CJobConfig.jobDetails.MailselectiveBackup)
                    {
                        List<Items>? mailBoxItems = m_objMainJob.MailBoxUsersList.Where(p => p.isSelected).ToList();
                        if (m_objMainJob.isMailBoxSelected == true)
                        {
                            for (int mailboxIndex = 0; mailboxIndex < mailBoxItems.Count; mailboxIndex++)
                            {
                                try
                                {
                                    mailBoxItems[mailboxIndex].Type = TypeEnum.MailBox.ToString();
                                    FullBackupItems.Add(mailBoxItems[mailboxIndex]);
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        ///Selective
                        List<Items>? mailBoxItems = m_objMainJob.MailBoxUsersList.Where(p => p.isSelected).ToList();
                        if (m_objMainJob.isMailBoxSelected == true)
                        {
                            for (int mailboxIndex = 0; mailboxIndex < mailBoxItems.Count; mailboxIndex++)
                            {

                                if (mailBoxItems[mailboxIndex].Paths == null || (mailBoxItems[mailboxIndex].Paths == null))
                                {
                                    mailBoxItems[mailboxIndex].Type = TypeEnum.MailBox.ToString();
                                    mailBoxItems[mailboxIndex].IsFile = true;
                                    FullBackupItems.Add(mailBoxItems[mailboxIndex]);

                                }
                                else
                                {

                                    try
                                    {
                                        mailBoxItems[mailboxIndex].Type = TypeEnum.MailBox.ToString();
                                        MailboxSelectiveItems.Add(mailBoxItems[mailboxIndex]);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch { }

                //SharePoint
                try
                {


                    // For sites, an entry whose Paths is null or "//" counts as a whole site, is
                    // marked IsFile and goes to the full list; any other path is selective.
                    if (!CJobConfig.jobDetails.SharePointBool)
                    {
                        List<Items>? sitesList = m_objMainJob.SitesList.Where(p => p.isSelected).OrderBy(p => p.IsFile == true).ToList();
                        if (m_objMainJob.isSitesSelected == true)
                        {
                            for (int sitesIndex = 0; sitesIndex < sitesList.Count; sitesIndex++)
                            {
                                try
                                {
                                    sitesList[sitesIndex].Type = TypeEnum.SharePoint.ToString();
                                    FullBackupItems.Add(sitesList[sitesIndex]);
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {



                        List<Items>? sitesList = m_objMainJob.SitesList.Where(p => p.isSelected).OrderBy(p => p.IsFile == true).ToList();
                        if (m_objMainJob.isSitesSelected == true)
                        {
                            for (int sitesIndex = 0; sitesIndex < sitesList.Count; sitesIndex++)
                            {
                                try
                                {
                                    if (sitesList[sitesIndex].Paths == null || (sitesList[sitesIndex].Paths == "//"))
                                    {
                                        sitesList[sitesIndex].Type = TypeEnum.SharePoint.ToString();
                                        sitesList[sitesIndex].IsFile = true;
                                        FullBackupItems.Add(sitesList[sitesIndex]);

                                    }
                                    else
                                    {

                                        try
                                        {
                                            sitesList[sitesIndex].Type = TypeEnum.SharePoint.ToString();
                                            OneDriveSelectiveItems.Add(sitesList[sitesIndex]);
                                        }
                                        catch { }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }

            }
            // Selective for mailbox
            if (!CJobConfig.jobDetails.MailselectiveBackup)
            {
                // FullBackupItems gathers the full-backup items from mail, OneDrive and sites
                // together. It is written under the job Id on every branch.
                new XmlUserMappingService().Write(m_objMainJob.Id, FullBackupItems);
            }
            else
            {
                new XmlUserMappingService().Write(m_objMainJob.Id, FullBackupItems);
                // The mailbox selective mapping is written only when MailselectiveBackup is on;
                // otherwise the collected MailboxSelectiveItems list is discarded.
                new XmlUserSelectiveMapping().Write(m_objMainJob.Id, MailboxSelectiveItems);
            }
            // The OneDrive selective file also holds the selective site items.
            if (!CJobConfig.jobDetails.OneDriveBackupBool && !CJobConfig.jobDetails.SharePointBool)
            {
                new XmlUserMappingService().Write(m_objMainJob.Id, FullBackupItems);

            }
            else
            {
                new XmlUserMappingService().Write(m_objMainJob.Id, FullBackupItems);
                // selective for one drive
                XmlUserSelectiveforOneDrive xmlUserSelectiveforOneDrive = new XmlUserSelectiveforOneDrive();
                // Written when either OneDrive or SharePoint selective backup is on, and keyed by
                // the same job Id as the other mapping files.
                xmlUserSelectiveforOneDrive.Write(m_objMainJob.Id, OneDriveSelectiveItems);
            }
            JobsOverviewOperations jobsOverview = new JobsOverviewOperations();
            // Stores the value 1 through JobsOverviewOperations after every mapping file is
            // written and before any task is registered.
            jobsOverview.SaveIntValue(1);

            // Immediate mode registers a task named after the job Id with no trigger, then starts
            // it straight away instead of waiting for a schedule.
            if (IsImmediateMode)
            {
                try

                {
                    using (TaskService ts = new TaskService())

                    {
                        TaskDefinition td = ts.NewTask();

                        td.RegistrationInfo.Description = "Solrevo Backup Job";

                        td.Principal.RunLevel = TaskRunLevel.Highest;

                        td.Settings.DisallowStartIfOnBatteries = false;

                        td.Settings.StopIfGoingOnBatteries = false;

                        td.Settings.DisallowStartIfOnBatteries = false;

                        td.Settings.StopIfGoingOnBatteries = false;

                        string? exePath = PathHelper.GetBackendExePath();

                        // The backend executable receives the job Id as its only argument, which
                        // is how it finds the files saved above under that Id.
                        td.Actions.Add(new ExecAction(exePath, m_objMainJob.Id, null));

                        // CreateOrUpdate replaces any existing task with the same job Id, and
                        // InteractiveToken runs the task in the session of the user who is logged
                        // on.
                        Microsoft.Win32.TaskScheduler.Task task = ts.RootFolder.RegisterTaskDefinition(

                            m_objMainJob.Id,

                            td,

                            TaskCreation.CreateOrUpdate,

                            null,

                            null,

                            TaskLogonType.InteractiveToken,

                            null);

                        task.Run();
                        // Shown only after task.Run returns; if registration or Run throws, the
                        // exception propagates and no message appears.
                        MessageBox.Show("Backup will run immediately.");

                    }

                }

                catch (Exception ex)

                {
                    throw;
                }
            }
            else
            {
                // Schedule mode passes the trigger built in SaveBackupJob, and the task runs only
                // when that trigger fires.
                CreateJobTaskInTaskScheduler(jobTrigger, maxTime);
            }



        }

        catch (Exception ex)

        {
            throw;
        }

    }

    /// <summary>
    /// Registers the task under the job Id, the same name the immediate path uses, so saving a job
    /// again targets the same task name. The task gets high process priority and the highest run
    /// level, and it ignores battery state.
    /// </summary>
    private void CreateJobTaskInTaskScheduler(Trigger? jobTrigger = null, TimeSpan? maxTime = null)
    {
        try
        {
            using (TaskService ts = new TaskService())
            {
                // Create a new task.
                TaskDefinition td = ts.NewTask();

                // Set the task description.
                td.RegistrationInfo.Description = "Solrevo Backup Job";

                // Create an action that will execute the backend application when the task runs.
                string? exePath = PathHelper.GetBackendExePath();

                td.Actions.Add(new ExecAction(exePath, m_objMainJob.Id, null));
                // Raise the task priority
                td.Settings.Priority = ProcessPriorityClass.High;


                // Set the task to run with highest privileges (elevated)

                td.Principal.RunLevel = TaskRunLevel.Highest;

                // Allow the task to start even if the device is on battery power

                td.Settings.DisallowStartIfOnBatteries = false;


                // Allow the task to continue running even if the device goes on battery

                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;


                // Handle time-based criteria
                if (maxTime.HasValue)
                {
                    // SaveBackupJob always passes null, so this limit is only applied when another
                    // caller supplies a value.
                    td.Settings.ExecutionTimeLimit = maxTime.Value;
                }

                // Apply the determined trigger for the scheduled task
                if (jobTrigger != null)
                {
                    // The chosen trigger is the task's only trigger.
                    td.Triggers.Add(jobTrigger);
                }



                // Register the task in the scheduler.
                ts.RootFolder.RegisterTaskDefinition(m_objMainJob.Id, td);
            }
        }
        catch (Exception ex)
        {
            throw;
        }
    }

}

/// <summary>
/// The constructor sets the field directly, so the initial selection raises no change. The setter
/// raises a change even when the value is the same.
/// </summary>
public sealed class ScheduleOption : ViewModelBase
{
    private bool isSelected;

    public ScheduleOption(string title, bool isSelected = false)
    {
        Title = title;
        this.isSelected = isSelected;
    }

    public string Title { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// No command in this file clears the other days, so several days can be selected at once;
/// BuildScheduleData reads every selected day.
/// </summary>
public sealed class ScheduleDayOption : ViewModelBase
{
    private bool isSelected;

    public ScheduleDayOption(string title, bool isSelected = false)
    {
        Title = title;
        this.isSelected = isSelected;
    }

    public string Title { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged();
        }
    }
}


/// <summary>
/// Output format entry; the step keeps one selected per list.
/// </summary>
public sealed class OutputFormatOption : ViewModelBase
{
    /// <summary>
    /// Same pattern as ScheduleOption: the initial value is set without notification, and every
    /// later set raises IsSelected.
    /// </summary>
    private bool isSelected;

    public OutputFormatOption(string title, bool isSelected = false)
    {
        Title = title;
        this.isSelected = isSelected;
    }

    public string Title { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// Plain data passed to SchedulerService.CreateTrigger. MonthlyDay stays 0 and SelectedWeekDays
/// stays empty unless the matching schedule type filled them in.
/// </summary>
public class ScheduleData
{
    public DateTime StartDateTime { get; set; }
    public DateTime? ExpireDateTime { get; set; }

    public int DaysInterval { get; set; }
    public int WeeklyInterval { get; set; }
    public int MonthlyDay { get; set; }

    public ScheduleType ScheduleType { get; set; }
    public List<DayOfWeek> SelectedWeekDays { get; set; } = new();
}




/// <summary>
/// Microsoft 365 starts selected. Choosing another source updates the selection flags and reports
/// the new source's title to the owner.
/// </summary>
public sealed class BackupSelectionStepViewModel : ViewModelBase
{
    /// <summary>
    /// Callback supplied by the owner; it receives the title of the chosen source, not the option
    /// object.
    /// </summary>
    private readonly Action<string> selectSource;

    public ObservableCollection<BackupSourceOption> Sources { get; } =
    [
        new("SharePoint", "Back up SharePoint sites, libraries, and their content.", "/Images/Microsoft_Office_SharePoint_ICON 1.png"),
        new("Microsoft 365", "Back up mailboxes, OneDrive for Business, and Microsoft 365 groups.", "/Images/Microsoft_365_(2022).png", true)
    ];

    public BackupSelectionStepViewModel(Action<string> selectSource)
    {
        this.selectSource = selectSource;
        SelectSourceCommand = new RelayCommand<BackupSourceOption>(SelectSource);
    }

    public ICommand SelectSourceCommand { get; }

    /// <summary>
    /// A null argument is ignored. The callback runs on every click, including a click on the
    /// source that is already selected.
    /// </summary>
    private void SelectSource(BackupSourceOption? source)
    {
        if (source is null)
        {
            return;
        }

        foreach (var item in Sources)
        {
            item.IsSelected = ReferenceEquals(item, source);
        }

        selectSource(source.Title);
    }
}

/// <summary>
/// Holds the fixed text and icon path for one source card, plus a selection flag that raises a
/// change on every set.
/// </summary>
public sealed class BackupSourceOption : ViewModelBase
{
    private bool isSelected;

    public BackupSourceOption(string title, string description, string icon, bool isSelected = false)
    {
        Title = title;
        Description = description;
        Icon = icon;
        this.isSelected = isSelected;
    }

    public string Title { get; }

    public string Description { get; }

    public string Icon { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged();
        }
    }
}

/// <summary>
/// Holds the fixed title, description, note and icon for one backup type card, plus a selection
/// flag that notifies on every set.
/// </summary>
public sealed class BackupTypeOption : ViewModelBase
{
    private bool isSelected;

    public BackupTypeOption(string title, string description, string note, string icon, bool isSelected = false)
    {
        Title = title;
        Description = description;
        Note = note;
        Icon = icon;
        this.isSelected = isSelected;
    }

    public string Title { get; }

    public string Description { get; }

    public string Note { get; }

    public string Icon { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            OnPropertyChanged();
        }
    }
}
