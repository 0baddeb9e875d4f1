using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

/// <summary>
/// A project template as the V1 API returns it, with all its versions (the active one flagged).
/// </summary>
public class ProjectTemplateApiData
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public ProjectTemplateType TemplateType { get; set; }

    public string? AccessGroupName { get; set; }

    public long ActiveVersionId { get; set; }

    public List<ProjectTemplateVersionApiData> TemplateVersions { get; set; } = new();
}
