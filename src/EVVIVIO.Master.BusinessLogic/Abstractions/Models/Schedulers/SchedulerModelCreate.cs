namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;

/// <summary>
/// A scheduler to create: it starts a work definition or a workflow on a schedule definition.
/// </summary>
public class SchedulerModelCreate
{
    public long ScheduleDefinitionId { get; set; }

    public long? WorkDefinitionId { get; set; }

    public long? WorkflowSchemaId { get; set; }

    /// <summary>
    /// The author's offset from UTC in whole hours; schedule times are in the author's time.
    /// </summary>
    public int AuthorTimeZoneOffset { get; set; }

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
