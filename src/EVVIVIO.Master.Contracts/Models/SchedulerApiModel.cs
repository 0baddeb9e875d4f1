namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The fields of a scheduler sent to create or update it: a schedule definition and either a work
/// definition or a workflow.
/// </summary>
public class SchedulerApiModel
{
    public long ScheduleDefinitionId { get; set; }

    public long? WorkDefinitionId { get; set; }

    public long? WorkflowSchemaId { get; set; }

    /// <summary>
    /// The author's offset from UTC in whole hours, -12 to 14.
    /// </summary>
    public int? AuthorTimeZoneOffset { get; set; }

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
