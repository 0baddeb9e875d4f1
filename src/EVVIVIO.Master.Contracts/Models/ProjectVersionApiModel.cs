namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// A version of a project within the project details; the file type is its extension ("zip").
/// </summary>
public class ProjectVersionApiModel
{
    public long Id { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    public string FileType { get; set; } = null!;

    public DateTime CreatedOn { get; set; }
}
