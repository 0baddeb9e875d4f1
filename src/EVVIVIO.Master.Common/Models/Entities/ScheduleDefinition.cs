/*
 * Entity for a named schedule: a mode, an optional cron expression and calendar data, calendar
 * start times, creation and change times, and the schedulers that use it.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class ScheduleDefinition : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public ScheduleMode ScheduleMode { get; set; }
    public string? CronExpression { get; set; }
    public string? CalendarData { get; set; }
    /// <summary>
    /// Declared non-nullable, unlike CronExpression and CalendarData.
    /// </summary>
    public string CalendarStartTimes { get; set; } = null!;

    public DateTime CreatedOn { get; set; }

    public DateTime? ModifiedOn { get; set; }
    public ICollection<Scheduler> Schedulers { get; set; } = new List<Scheduler>();
}
