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
    public List<long> AgentGroupIds { get; set; } = new();
    public ICollection<WorkDefinitionParameter> WorkDefinitionParams { get; set; } = new List<WorkDefinitionParameter>();
}
