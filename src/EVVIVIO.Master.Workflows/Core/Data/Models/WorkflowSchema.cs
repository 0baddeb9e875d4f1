using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Core.Data.Models;

/// <summary>
/// A saved workflow: its activity sequence as JSON and the state of its last run.
/// </summary>
public class WorkflowSchema : IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }

    /// <summary>
    /// The <see cref="ActivitySequenceModel"/> as <see cref="Serializers.ActivitySequenceSerializer"/> writes it.
    /// </summary>
    public string ActivitySequence { get; set; } = null!;

    /// <summary>
    /// Tags of the schema, joined by commas.
    /// </summary>
    public string? Tags { get; set; }

    public WorkflowStatuses? LastStatus { get; set; }
    public Guid? LastInstanceId { get; set; }
    public DateTime? LastStartTime { get; set; }
    public DateTime? LastEndTime { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public bool IsDeleted { get; set; }
}
