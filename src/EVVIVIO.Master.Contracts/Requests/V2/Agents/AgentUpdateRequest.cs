/*
 * Carries the new fields of an existing agent, the same set that AgentCreateRequest has. Name
 * alone is marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Agents;

/// <summary>
/// The fields of an agent to update; notification statuses are NotificationStatus names.
/// </summary>
public class AgentUpdateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? HostId { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long>? AgentGroupIds { get; set; }

    /// <summary>
    /// WithCredential defaults to false when it is omitted.
    /// </summary>
    public bool WithCredential { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public string? NotificationEmail { get; set; }

    public string[]? NotificationStatuses { get; set; }

    /// <summary>
    /// ScreenWidth and ScreenHeight are nullable, so either may be left out.
    /// </summary>
    public int? ScreenWidth { get; set; }

    public int? ScreenHeight { get; set; }
}
