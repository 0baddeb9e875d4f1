using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

/// <summary>
/// The fields of a project template to update; the template type is a ProjectTemplateType name.
/// </summary>
public class ProjectTemplateUpdateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    [Required]
    public string TemplateType { get; set; } = null!;

    public long? AccessGroupId { get; set; }
}
