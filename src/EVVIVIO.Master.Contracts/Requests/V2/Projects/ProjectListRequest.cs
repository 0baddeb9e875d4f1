namespace EVVIVIO.Master.Contracts.Requests.V2.Projects;

/// <summary>
/// Filter of the project list: a search term and an access group.
/// </summary>
public class ProjectListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
