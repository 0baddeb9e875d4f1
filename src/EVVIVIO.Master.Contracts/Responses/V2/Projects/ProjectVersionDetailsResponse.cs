namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// A project version; the file type is its extension ("zip").
/// </summary>
public class ProjectVersionDetailsResponse
{
    public long Id { get; set; }

    public long ProjectId { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    public bool IsActive { get; set; }

    public string FileType { get; set; } = null!;

    public DateTime CreatedOn { get; set; }
}
