/*
 * Describes one version of a project template. Version, Description and FileName may be null, and
 * TemplateId refers to the template the version belongs to.
 */
namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// A project template version.
/// </summary>
public class ProjectTemplateVersionDetailsResponse
{
    public long Id { get; set; }

    public long TemplateId { get; set; }

    public string? Version { get; set; }

    public string? Description { get; set; }

    public string? FileName { get; set; }

    public bool IsActive { get; set; }
}
