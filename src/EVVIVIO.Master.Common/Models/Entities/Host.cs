using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Host : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public Guid Key { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public int MaxAgentsCount { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public ICollection<Agent> Agents { get; set; } = new List<Agent>();
}
