namespace Master.ApiModels;

/// <summary>
/// Form fields of a new project upload; the package comes as the form's file.
/// </summary>
public class ProjectUploadApiData
{
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? Version { get; set; }

    public bool? HasDependencies { get; set; }

    public long? AccessGroupId { get; set; }

    public bool? IsPrivate { get; set; }
}
