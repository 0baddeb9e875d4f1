using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Hosts;

/// <summary>
/// The fields of a host to create.
/// </summary>
public class HostCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int AgentsLimit { get; set; }

    public long? AccessGroupId { get; set; }
}
