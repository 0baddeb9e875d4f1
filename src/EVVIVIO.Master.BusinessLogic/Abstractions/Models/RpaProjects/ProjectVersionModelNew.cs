namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;

/// <summary>
/// A version of a project not yet stored, with the values proposed for the upload form.
/// </summary>
public class ProjectVersionModelNew
{
    public long ProjectId { get; set; }

    public string? Version { get; set; }

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }
}
