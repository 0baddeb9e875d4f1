namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The fields of a schedule definition sent to create or update it; ScheduleMode is a ScheduleMode name.
/// </summary>
public class ScheduleDefinitionApiModel
{
    public string Name { get; set; }

    public string ScheduleMode { get; set; }

    public string CronExpression { get; set; }

    /// <summary>
    /// The calendar dates, separated by ';'.
    /// </summary>
    public string CalendarData { get; set; }

    /// <summary>
    /// The start times of each calendar date, separated by ',', e.g. "08:00,17:30".
    /// </summary>
    public string CalendarStartTimes { get; set; }

    /// <summary>
    /// <see cref="CalendarData"/> as dates in ascending order; empty when there is none.
    /// </summary>
    public List<DateOnly> CalendarDates =>
        string.IsNullOrEmpty(CalendarData)
            ? []
            : CalendarData
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(DateOnly.Parse)
                .OrderBy(d => d)
                .ToList();
}
