namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// Filter of the workflow list: a search term and an access group.
/// </summary>
public class WorkflowListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
