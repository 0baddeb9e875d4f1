/*
 * Entity for a work definition: the project and optional project version it uses, an optional work
 * queue with its limits, agent group ids, an execution timeout, logging mode, repeat and session
 * flags, and its parameters.
 */
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkDefinition : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public bool IsDeleted { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public long ProjectId { get; set; }
    public RpaProject Project { get; set; } = null!;
    public long? WorkQueueId { get; set; }
    public WorkQueue? WorkQueue { get; set; }
    /// <summary>
    /// Agent groups are kept as a plain list of ids rather than navigation entities, and the list
    /// starts empty rather than null.
    /// </summary>
    public List<long> AgentGroupIds { get; set; } = new();
    public long? UsedProjectVersionId { get; set; }
    public int? WorkQueueMaxUnhandledElements { get; set; }
    public int? WorkQueueStartTimeout { get; set; }
    public int? ExecutionTimeout { get; set; }
    public bool IsRepeatable { get; set; }
    public StatusLog LoggingMode { get; set; }
    public bool CreateSession { get; set; }
    public ICollection<WorkDefinitionParameter> WorkDefinitionParams { get; set; } = new List<WorkDefinitionParameter>();
}
