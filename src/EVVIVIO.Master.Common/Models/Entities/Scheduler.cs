/*
 * Entity for a scheduler that binds a schedule definition to a work definition or a workflow
 * schema id, with an active flag, a job id, the author's time zone offset, an optional access
 * group and creation and change times.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Scheduler : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public bool IsActive { get; set; }
    public string? JobId { get; set; }
    public int AuthorTimeZoneOffset { get; set; }
    public long ScheduleDefinitionId { get; set; }
    public ScheduleDefinition ScheduleDefinition { get; set; } = null!;
    public long? WorkDefinitionId { get; set; }
    public WorkDefinition? WorkDefinition { get; set; }

    /// <summary>
    /// The workflow schema started when no work definition is set.
    /// </summary>
    public long? WorkflowSchemaId { get; set; }

    public long? AccessGroupId { get; set; }

    public AccessGroup? AccessGroup { get; set; }

    public DateTime CreatedOn { get; set; }

    public DateTime? ModifiedOn { get; set; }
}
