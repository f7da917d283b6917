using Microsoft.Win32.TaskScheduler;

namespace Solrevo.Office365Backup.ViewModels;

public enum ScheduleType
{
    OneTime,
    Daily,
    Weekly,
    Monthly
}

/// <summary>
/// Turns the wizard's schedule into the Task Scheduler trigger that starts the backend.
/// </summary>
public class SchedulerService
{
    /// <summary>
    /// Starts at StartDateTime and ends at ExpireDateTime when one is set.
    /// </summary>
    public Trigger CreateTrigger(ScheduleData data)
    {
        Trigger trigger = data.ScheduleType switch
        {
            ScheduleType.Daily => new DailyTrigger((short)data.DaysInterval),
            ScheduleType.Weekly => new WeeklyTrigger(
                data.SelectedWeekDays.Aggregate((DaysOfTheWeek)0, (days, day) => days | (DaysOfTheWeek)(1 << (int)day)),
                (short)data.WeeklyInterval),
            ScheduleType.Monthly => new MonthlyTrigger(data.MonthlyDay),
            _ => new TimeTrigger()
        };

        trigger.StartBoundary = data.StartDateTime;
        if (data.ExpireDateTime.HasValue)
            trigger.EndBoundary = data.ExpireDateTime.Value;
        return trigger;
    }
}
