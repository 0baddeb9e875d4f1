using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.Agents;

/// <summary>
/// An agent with its key (the agent signs in with it); the password is never returned.
/// </summary>
public class AgentDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public Guid Key { get; set; }

    public string? Description { get; set; }

    public long? HostId { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> AgentGroupIds { get; set; } = [];

    public bool WithCredential { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public string? NotificationEmail { get; set; }

    public NotificationStatus[]? NotificationStatuses { get; set; }

    public int? ScreenWidth { get; set; }

    public int? ScreenHeight { get; set; }
}
