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

    public string? Description { get; set; }

    public long? HostId { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> AgentGroupIds { get; set; } = [];

    public bool WithCredential { get; set; }

    public string? Login { get; set; }

    /// <summary>
    /// The agent's password, already encrypted; null when the agent has no credentials.
    /// </summary>
    public string? Password { get; set; }

    public string? NotificationEmail { get; set; }

    public NotificationStatus? NotificationStatuses { get; set; }

    public int? ScreenWidth { get; set; }

    public int? ScreenHeight { get; set; }
}
