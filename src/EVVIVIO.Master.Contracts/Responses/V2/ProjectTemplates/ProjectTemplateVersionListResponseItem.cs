namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// A version of the template's version list.
/// </summary>
public class ProjectTemplateVersionListResponseItem
{
    public long Id { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public DateTime CreatedOn { get; set; }
}
