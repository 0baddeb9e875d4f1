using System.Globalization;
using EVVIVIO.Master.Common.Models.Enums;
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
    public DateTime CreatedOn { get; set; }

    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// The agent's connection to the agent hub.
    /// </summary>
    public AgentState State { get; set; }

    public AgentAction? Action { get; set; }

    public string? ClientVersion { get; set; }

    public string? ClientInfo { get; set; }

    /// <summary>
    /// The work item the agent runs; null when it is free.
    /// </summary>
    public long? CurrentWorkItemId { get; set; }

    public bool IsBusy => CurrentWorkItemId.HasValue;

    /// <summary>
    /// The user the agent is known by in the agent hub (its bearer token is issued to its id).
    /// </summary>
    public string ClientId => Id.ToString(CultureInfo.InvariantCulture);

    public string SecretKey => Name;
}
