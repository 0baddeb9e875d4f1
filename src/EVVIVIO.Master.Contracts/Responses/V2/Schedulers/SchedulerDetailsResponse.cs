/*
 * Describes a stored scheduler. Its schedule definition id is required, while the work definition
 * and workflow schema ids are both nullable, and the author's time zone offset is an int.
 */
namespace EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

/// <summary>
/// A stored scheduler.
/// </summary>
public class SchedulerDetailsResponse
{
    public long Id { get; set; }

    public long ScheduleDefinitionId { get; set; }

    public long? WorkDefinitionId { get; set; }

    public long? WorkflowSchemaId { get; set; }

    public int AuthorTimeZoneOffset { get; set; }

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
