namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// A project template of the list with its type and the number of its active version.
/// </summary>
public class ProjectTemplateListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string TemplateType { get; set; } = null!;

    public long? AccessGroupId { get; set; }

    public string? ActiveVersion { get; set; }
}
