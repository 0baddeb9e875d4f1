namespace Master.ApiModels;

/// <summary>
/// An RPA project as the V1 API returns it, with all its versions (the active one flagged).
/// </summary>
public class ProjectApiData
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsPrivate { get; set; }

    public string? AccessGroupName { get; set; }

    public long? ActiveVersionId { get; set; }

    public List<ProjectVersionApiData> ProjectVersions { get; set; } = new();
}
