using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;

/// <summary>
/// A stored agent as it is shown and edited, with its details and agent groups.
/// </summary>
public class AgentModelEdit
{
    public long Id { get; set; }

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
    /// The agent's password, encrypted; null when it is not to be changed or the agent has no credentials.
    /// </summary>
    public string? Password { get; set; }

    public string? NotificationEmail { get; set; }

    public NotificationStatus? NotificationStatuses { get; set; }

    public int? ScreenWidth { get; set; }

    public int? ScreenHeight { get; set; }
}
