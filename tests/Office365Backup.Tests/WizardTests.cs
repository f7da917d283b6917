/*
 * Tests the backup job wizard's view models and models. It covers how schedules become Task
 * Scheduler triggers, how the option and destination steps write into the draft and into
 * CJobConfig.jobDetails, how folder trees cascade checks and build Graph paths, and how the draft
 * is cloned and shown on review. Some tests switch CurrentCulture to ja-JP or th-TH to show that
 * time text and date filters do not follow the culture. Private members are reached by reflection.
 * Tests that use the static CJobConfig.jobDetails first assign a new Job.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.Win32.TaskScheduler;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.ViewModels;

namespace Office365Backup.Tests;

public class WizardTests
{
    /// <summary>
    /// Fixed start with nonzero minutes, reused so trigger boundaries can be compared exactly.
    /// </summary>
    private static readonly DateTime Start = new(2026, 12, 20, 1, 30, 0);

    [Fact]
    public void CreateTrigger_GivesATriggerForEachScheduleType_FromTheStartTime()
    {
        var scheduler = new SchedulerService();

        // OneTime gives a TimeTrigger with no end, so EndBoundary stays at DateTime.MaxValue.
        var once = scheduler.CreateTrigger(new ScheduleData { ScheduleType = ScheduleType.OneTime, StartDateTime = Start });
        Assert.IsType<TimeTrigger>(once);
        Assert.Equal((Start, DateTime.MaxValue), (once.StartBoundary, once.EndBoundary));

        // Daily copies DaysInterval into the trigger and uses ExpireDateTime as its EndBoundary.
        var daily = Assert.IsType<DailyTrigger>(scheduler.CreateTrigger(new ScheduleData
        {
            ScheduleType = ScheduleType.Daily, StartDateTime = Start, DaysInterval = 3, ExpireDateTime = Start.AddMonths(1)
        }));
        Assert.Equal((3, Start, Start.AddMonths(1)), (daily.DaysInterval, daily.StartBoundary, daily.EndBoundary));

        var weekly = Assert.IsType<WeeklyTrigger>(scheduler.CreateTrigger(new ScheduleData
        {
            ScheduleType = ScheduleType.Weekly, StartDateTime = Start, WeeklyInterval = 2,
            SelectedWeekDays = { DayOfWeek.Sunday, DayOfWeek.Wednesday, DayOfWeek.Saturday }
        }));
        // The selected DayOfWeek values are combined as flags into DaysOfTheWeek.
        Assert.Equal(DaysOfTheWeek.Sunday | DaysOfTheWeek.Wednesday | DaysOfTheWeek.Saturday, weekly.DaysOfWeek);
        Assert.Equal(2, weekly.WeeksInterval);

        var monthly = Assert.IsType<MonthlyTrigger>(scheduler.CreateTrigger(new ScheduleData
        {
            ScheduleType = ScheduleType.Monthly, StartDateTime = Start, MonthlyDay = 15
        }));
        // MonthlyDay 15 becomes the only entry in DaysOfMonth.
        Assert.Equal(new[] { 15 }, monthly.DaysOfMonth);
    }

    [Fact]
    public void BackupOptions_ParseTheStartTime_AndKeepTheEndDateAsSet()
    {
        var draft = new CreateBackupJobDraft();
        var options = new BackupOptionsStepViewModel(draft);

        // Under ja-JP, the 12-hour text 02:45 PM must still parse to 14:45.
        CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
        options.SelectedStartTimeText = "02:45 PM";
        // Text that does not parse is rejected, and both StartTime and the text keep the last
        // valid value.
        options.SelectedStartTimeText = "quarter past";
        Assert.Equal(new TimeSpan(14, 45, 0), options.StartTime);
        Assert.Equal("02:45 PM", options.SelectedStartTimeText);

        options.StartDate = Start.Date;
        options.IsAllDay = false;
        // Turning all-day off makes ActiveDays something other than all. Turning it back on leaves
        // StartDate as the chosen date in DateTime.ToString form.
        Assert.NotEqual("all", draft.ActiveDays);
        options.IsAllDay = true;
        Assert.Equal(Start.Date.ToString(), draft.StartDate);

        Assert.True(options.HasNoEndDate);
        // Clearing HasNoEndDate fills EndDate with one month after today, and reading it a second
        // time gives the same value.
        options.HasNoEndDate = false;
        var end = options.EndDate;
        Assert.Equal(DateTime.Today.AddMonths(1), end);
        Assert.Equal(end, options.EndDate);
        Assert.False(options.HasNoEndDate);

        // Once HasNoEndDate is set again, even an EndDate assigned afterwards is dropped, so
        // BuildScheduleData gives a null ExpireDateTime.
        options.HasNoEndDate = true;
        options.EndDate = end;
        var schedule = (ScheduleData)typeof(BackupOptionsStepViewModel)
            .GetMethod("BuildScheduleData", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(options, null)!;
        Assert.Null(schedule.ExpireDateTime);
    }

    [Fact]
    public void Destination_SavesTheIncrementalFlagsInEitherOrder_AndGregorianDateFilters()
    {
        // jobDetails is static, so a fresh Job keeps out flags left by other tests.
        CJobConfig.jobDetails = new CommonAPI.Job();
        var destination = new DestinationStepViewModel();
        // Mailbox sets incremental before enabled, and OneDrive sets it after. Both orders must
        // leave the flag saved on the job.
        destination.IsMailboxIncremental = true;
        destination.IsMailboxEnabled = true;
        destination.IsOneDriveEnabled = true;
        destination.IsOneDriveIncremental = true;
        Assert.True(CJobConfig.jobDetails.incrementalMigration && CJobConfig.jobDetails.incrementalOndrive);

        // The th-TH default calendar numbers years differently from the Gregorian one. The
        // expected filter uses the DateTime's Day, Month and Year, which are always Gregorian.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        destination.IsSharePointIncremental = true;
        destination.IsSharePointEnabled = true;
        Assert.True(CJobConfig.jobDetails.incrementalSharePoint);
        var day = destination.SharePointStartDate;
        // The filter is a one-day range in dd-MM-yyyy form, from the start date to that same date.
        Assert.Equal($"{day.Day:00}-{day.Month:00}-{day.Year} to {day.Day:00}-{day.Month:00}-{day.Year}", CJobConfig.jobDetails.dateFilterSharepoint);

        // Reset clears all three incremental flags.
        destination.Reset();
        Assert.False(CJobConfig.jobDetails.incrementalMigration || CJobConfig.jobDetails.incrementalOndrive || CJobConfig.jobDetails.incrementalSharePoint);
    }

    [Fact]
    public void FolderNode_CheckCascadesDownAndUp_AndStopsAtTheDrive()
    {
        // IsDriveNode marks the top of the tree. Checks cascade up through folder nodes but stop
        // below the drive.
        var drive = new SelectableFolderNode("Documents") { IsDriveNode = true };
        var folder = new SelectableFolderNode("Reports", "f1", true) { Parent = drive };
        var first = new SelectableFolderNode("a.docx", "i1", false) { Parent = folder };
        var second = new SelectableFolderNode("b.docx", "i2", false) { Parent = folder };
        drive.Children.Add(folder);
        folder.Children.Add(first);
        folder.Children.Add(second);

        // Checking a folder checks every child but leaves the drive unchecked.
        folder.IsChecked = true;
        Assert.True(first.IsChecked && second.IsChecked);
        Assert.False(drive.IsChecked);

        // Unchecking one child unchecks its parent folder while the sibling stays checked.
        // Checking it again rechecks the folder, since all children are checked once more.
        first.IsChecked = false;
        Assert.False(folder.IsChecked);
        Assert.True(second.IsChecked);

        first.IsChecked = true;
        Assert.True(folder.IsChecked);
        Assert.False(drive.IsChecked);
    }

    [Fact]
    public void Microsoft365PathBuilder_GivesEachCategoryItsOwnPathAndType()
    {
        // Builds user u1 with a Mailbox branch, where Inbox holds Reports, and a Calendar branch,
        // where Work is given Type.calender.
        var root = new SelectableFolderNodeMail("Ann", "", false, true, "u1", "u1");
        var mailbox = new SelectableFolderNodeMail("Mailbox", "", false, true, "u1", "u1", root);
        var calendars = new SelectableFolderNodeMail("Calendar", "", false, true, "u1", "u1", root);
        var inbox = new SelectableFolderNodeMail("Inbox", "", true, true, "f1", "u1", mailbox);
        var reports = new SelectableFolderNodeMail("Reports", "", true, false, "f2", "u1", inbox);
        var work = new SelectableFolderNodeMail("Work", "", true, false, "c1", "u1", CommonAPI.Type.calender, calendars);
        root.Children.Add(mailbox);
        root.Children.Add(calendars);
        mailbox.Children.Add(inbox);
        inbox.Children.Add(reports);
        calendars.Children.Add(work);

        // GetUninitializedObject skips the constructor, so only m_job, set next, is in place when
        // ProcessNodeRecursiveType runs.
        var step = (Microsoft365DataSelectionStepViewModel)System.Runtime.CompilerServices.RuntimeHelpers
            .GetUninitializedObject(typeof(Microsoft365DataSelectionStepViewModel));
        typeof(Microsoft365DataSelectionStepViewModel).GetField("m_job", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(step, new CommonAPI.Job());
        var saved = new List<CommonAPI.Items>();
        typeof(Microsoft365DataSelectionStepViewModel).GetMethod("ProcessNodeRecursiveType", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(step, new object[] { root, "", saved });

        // A nested mail folder goes under childFolders of its parent, and a calendar goes under
        // calendars. Each path ends with a slash. Only folder nodes are saved, never root, Mailbox
        // or Calendar.
        Assert.Equal(new[] { ("u1/mailFolders/f1/", CommonAPI.Type.mail), ("u1/mailFolders/f1/childFolders/f2/", CommonAPI.Type.mail), ("u1/calendars/c1/", CommonAPI.Type.calender) },
            saved.Select(x => (x.Paths, x.ExchangeType)));
    }

    [Fact]
    public void DraftClone_SharesNoList()
    {
        var draft = new CreateBackupJobDraft { JobName = "Finance" };
        draft.SelectedPaths.Add("u1/mailFolders/f1");
        // Removing OriginalFiles leaves Pst as the draft's only format.
        draft.OutputFormats.Remove(OutputFormatType.OriginalFiles);

        // Clone must copy the lists, so adding to the clone leaves the draft's SelectedPaths and
        // OutputFormats unchanged.
        var clone = draft.Clone();
        clone.SelectedPaths.Add("u1/mailFolders/f2");
        clone.OutputFormats.Add(OutputFormatType.Zip);

        Assert.Equal("Finance", clone.JobName);
        Assert.Equal(new[] { "u1/mailFolders/f1" }, draft.SelectedPaths);
        Assert.Equal(new[] { OutputFormatType.Pst }, draft.OutputFormats);
        Assert.Equal(new[] { OutputFormatType.Pst, OutputFormatType.Zip }, clone.OutputFormats);
    }

    [Fact]
    public void ReviewRefresh_ShowsTheDraftAsItIsNow()
    {
        var draft = new CreateBackupJobDraft();
        var review = new ReviewCreateStepViewModel(draft);

        draft.JobName = "Legal";
        draft.EndDate = "20/01/2027";
        draft.SelectedPaths.Add("site/drive/Contracts");
        draft.BackupDestinationPath = @"E:\Legal\";
        // The review was built before the draft changed, so Refresh must read the draft again to
        // show the new values.
        review.Refresh();

        Assert.Equal("Legal", review.JobDetails[0].Value);
        Assert.Equal("20/01/2027", review.BackupOptions.Single(r => r.Label == "End Date:").Value);
        Assert.Equal(new[] { "site/drive/Contracts" }, review.SamplePaths);
        Assert.Equal(@"E:\Legal\", review.BackupDestinationPath);
    }

    [Fact]
    public void SharePointStep_ShowsTheJobsPaths_AndCountsTheCheckedTree()
    {
        // Both entries share site id s1. The one without Paths is listed by its Name, and the one
        // with Paths is listed by its path.
        CJobConfig.jobDetails = new CommonAPI.Job
        {
            SitesList = new() { new() { Id = "s1", Name = "Legal" }, new() { Id = "s1", Name = "Docs", driveId = "d1", folderId = "f1", Paths = "s1/d1/Docs" } }
        };
        var step = new SharePointDataSelectionStepViewModel();
        Assert.Equal(new[] { "Legal", "s1/d1/Docs" }, step.SelectedPaths);

        var site = new SelectableFolderNode("https://site") { HideCheckbox = true };
        var docs = new SelectableFolderNode("Docs", "f1", true) { Parent = site };
        var sub = new SelectableFolderNode("Sub", "f2", true) { Parent = docs };
        var file = new SelectableFolderNode("a.docx", "i1", false) { Parent = docs };
        site.Children.Add(docs);
        docs.Children.Add(sub);
        docs.Children.Add(file);
        // Checking Docs also checks Sub and a.docx. The site node hides its checkbox.
        docs.IsChecked = true;
        step.HierarchyNodes.Add(site);
        step.SelectedSite = null;

        // The values 2 and 1 match the two checked folders, Docs and Sub, and the one checked
        // file.
        Assert.Equal(new[] { "2", "1" }, step.SummaryRows.Skip(2).Select(r => r.Value));
    }
}
