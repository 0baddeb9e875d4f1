/*
 * Entity for a named agent group that holds agents and belongs to access groups, the other side of
 * AccessGroup.AgentGroups.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class AgentGroup : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public ICollection<Agent> Agents { get; set; } = new List<Agent>();
    public ICollection<AccessGroup> AccessGroups { get; set; } = new List<AccessGroup>();
}
