using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Host : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public int MaxAgentsCount { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    /// <summary>
    /// The machine key the host service signs in with.
    /// </summary>
    public Guid Key { get; set; }

    public DateTime CreatedOn { get; set; }

    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// The host hub connection of the host service; null when it is not connected.
    /// </summary>
    public string? ConnectionId { get; set; }

    /// <summary>
    /// The version the host service reported.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// When the host last connected or pinged (UTC).
    /// </summary>
    public DateTime? LastPing { get; set; }

    /// <summary>
    /// What the host service reported about its machine.
    /// </summary>
    public string? ClientInfo { get; set; }

    public ICollection<Agent> Agents { get; set; } = new List<Agent>();
}
