using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;

/// <summary>
/// A project template to create together with its first version, uploaded as <see cref="FileStream"/>.
/// </summary>
public class ProjectTemplateModelNew
{
    public string TemplateName { get; set; } = null!;

    public string? Description { get; set; }

    public ProjectTemplateType TemplateType { get; set; }

    public long? AccessGroupId { get; set; }

    public string? FileName { get; set; }

    public string Version { get; set; } = null!;

    /// <summary>
    /// The first version becomes the template's active version.
    /// </summary>
    public bool IsActive { get; set; }

    public Stream? FileStream { get; set; }

    public FileType FileType { get; set; }
}
