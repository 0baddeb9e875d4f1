namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// A version of a project template within the template details; the file type is its extension ("zip").
/// </summary>
public class ProjectTemplateVersionApiModel
{
    public long Id { get; set; }

    public string? Version { get; set; }

    public string? Description { get; set; }

    public string? FileName { get; set; }

    public string FileType { get; set; } = null!;
}
