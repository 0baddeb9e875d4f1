namespace Master.ApiModels;

/// <summary>
/// Form fields of a project version upload; the package comes as the form's file.
/// </summary>
public class ProjectUploadVersionApiData
{
    public int ProjectId { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public bool? IsActual { get; set; }

    public bool? HasDependencies { get; set; }
}
