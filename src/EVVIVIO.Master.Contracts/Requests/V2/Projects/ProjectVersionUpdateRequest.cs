namespace EVVIVIO.Master.Contracts.Requests.V2.Projects;

/// <summary>
/// The fields of a project version to update.
/// </summary>
public class ProjectVersionUpdateRequest
{
    public string? Description { get; set; }
}
