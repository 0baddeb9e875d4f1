using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class AccessGroup : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public ICollection<AgentGroup> AgentGroups { get; set; } = new List<AgentGroup>();
    public ICollection<AccessGroupToUserGroup> AccessGroupToUserGroups { get; set; } = new List<AccessGroupToUserGroup>();
}
