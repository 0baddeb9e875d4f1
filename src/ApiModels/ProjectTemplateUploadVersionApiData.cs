namespace Master.ApiModels;

/// <summary>
/// Form fields of a template version upload; the package comes as the form's file.
/// </summary>
public class ProjectTemplateUploadVersionApiData
{
    public int TemplateId { get; set; }

    public string FileName { get; set; } = null!;

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public bool? IsActual { get; set; }

    public bool? HasDependencies { get; set; }
}
