namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// A version of the project's version list.
/// </summary>
public class ProjectVersionListResponseItem
{
    public long Id { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreatedOn { get; set; }
}
