namespace EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

/// <summary>
/// The fields of a project template version to update.
/// </summary>
public class ProjectTemplateVersionUpdateRequest
{
    public string? Description { get; set; }
}
