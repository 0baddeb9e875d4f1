using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Projects;

/// <summary>
/// The fields of a project to update.
/// </summary>
public class ProjectUpdateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }
}
