using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;

/// <summary>
/// A scheduler as its Quartz job is built from it: what it starts and on which schedule.
/// </summary>
public class SchedulerModel
{
    public long Id { get; set; }

    /// <summary>
    /// The schedule definition the scheduler runs on.
    /// </summary>
    public ScheduleDefinitionModel ScheduleType { get; set; } = null!;

    /// <summary>
    /// The author's offset from UTC in whole hours; schedule times are in the author's time.
    /// </summary>
    public int AuthorTimeZoneOffset { get; set; }

    /// <summary>
    /// The work definition started; when set, it takes priority over <see cref="WorkflowSchemaId"/>.
    /// </summary>
    public long? WorkDefinitionId { get; set; }

    public long? WorkflowSchemaId { get; set; }
}
