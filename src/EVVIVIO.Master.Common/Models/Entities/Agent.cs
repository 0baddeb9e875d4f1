using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Agent : IRestrictedEntity, ISecretEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public Guid Key { get; set; }
    public bool IsDeleted { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public long? HostId { get; set; }
    public Host? Host { get; set; }
    public DetailedAgent Detailed { get; set; } = null!;
    public ICollection<AgentGroup> AgentGroups { get; set; } = new List<AgentGroup>();
    public string SecretKey => Name;
}
