using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;

/// <summary>
/// An agent to create.
/// </summary>
public class AgentModelNew
{
    public string Name { get; set; } = null!;

    /// <summary>
    /// The machine key the agent signs in with.
    /// </summary>
    public Guid Key { get; set; }

    public List<long> AgentGroupIds { get; set; } = [];

    /// <summary>
    /// The agent's password, already encrypted; null when the agent has no credentials.
    /// </summary>
    public string? Password { get; set; }

    public NotificationStatus? NotificationStatuses { get; set; }
}
