namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The agent that ran a work item.
/// </summary>
public class WorkItemsListResponseAgentItem
{
    public long Id { get; set; }

    public string? Name { get; set; }
}
