using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;

/// <summary>
/// A schedule definition (schedule type) to create.
/// </summary>
public class ScheduleDefinitionModelCreate
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public ScheduleMode ScheduleMode { get; set; }

    public string? CronExpression { get; set; }

    /// <summary>
    /// The calendar dates, separated by ';'.
    /// </summary>
    public string? CalendarData { get; set; }

    /// <summary>
    /// The start times of each calendar date, separated by ',', e.g. "08:00,17:30".
    /// </summary>
    public string? CalendarStartTimes { get; set; }
}
