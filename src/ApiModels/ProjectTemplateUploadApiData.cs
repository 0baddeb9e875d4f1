using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

/// <summary>
/// Form fields of a new template upload; the package comes as the form's file.
/// </summary>
public class ProjectTemplateUploadApiData
{
    public string FileName { get; set; } = null!;

    public string Name { get; set; } = null!;

    public ProjectTemplateType TemplateType { get; set; }

    public string? Description { get; set; }

    public string? Version { get; set; }

    public bool? HasDependencies { get; set; }
}
