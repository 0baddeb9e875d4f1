using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;

/// <summary>
/// A stored project template as it is shown and edited, with its versions.
/// </summary>
public class ProjectTemplateModelEdit
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public ProjectTemplateType TemplateType { get; set; }

    public long? AccessGroupId { get; set; }

    public ProjectTemplateVersionModel? ActiveVersion { get; set; }

    public List<ProjectTemplateVersionModel> TemplateVersions { get; set; } = [];
}
