using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// The name, description and access group of a workflow to create (with an empty diagram).
/// </summary>
public class WorkflowCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }
}
