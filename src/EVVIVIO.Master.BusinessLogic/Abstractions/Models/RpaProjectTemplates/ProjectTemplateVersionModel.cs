using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;

/// <summary>
/// A version of a project template: read from the store, or uploaded as <see cref="FileStream"/>.
/// Also carries the template's own fields when a template is created with its first version.
/// </summary>
public class ProjectTemplateVersionModel
{
    public long Id { get; set; }

    public long TemplateId { get; set; }

    public string? TemplateName { get; set; }

    public ProjectTemplateType TemplateType { get; set; }

    public long? AccessGroupId { get; set; }

    public string? FileName { get; set; }

    public string? Version { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// True when this is (or is to become) the template's active version.
    /// </summary>
    public bool IsActive { get; set; }

    public bool HasDependencies { get; set; }

    public FileType FileType { get; set; }

    public Stream? FileStream { get; set; }

    /// <summary>
    /// The template of a version read from the store.
    /// </summary>
    public RpaProjectTemplate? ProjectTemplate { get; set; }
}
