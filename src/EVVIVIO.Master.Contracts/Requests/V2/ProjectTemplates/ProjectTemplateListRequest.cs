namespace EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

/// <summary>
/// Filter of the project template list: a search term and an access group.
/// </summary>
public class ProjectTemplateListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
