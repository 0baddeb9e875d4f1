using System.Globalization;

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
    /// The dates of <see cref="CalendarData"/> in ascending order, leaving out what is not a date.
    /// </summary>
    public List<DateOnly> CalendarDates =>
        (CalendarData ?? string.Empty)
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(d => DateOnly.TryParse(d, CultureInfo.InvariantCulture, out var date) ? date : (DateOnly?)null)
            .OfType<DateOnly>()
            .OrderBy(d => d)
            .ToList();
}
