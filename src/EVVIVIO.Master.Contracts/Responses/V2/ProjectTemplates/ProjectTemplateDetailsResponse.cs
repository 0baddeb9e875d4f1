using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// A project template with its active version and all its versions.
/// </summary>
public class ProjectTemplateDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? TemplateType { get; set; }

    public long? AccessGroupId { get; set; }

    public ProjectTemplateVersionApiModel? ActiveVersion { get; set; }

    public List<ProjectTemplateVersionApiModel> TemplateVersions { get; set; } = [];
}
