namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The work queue of a work item.
/// </summary>
public class WorkItemsListResponseQueueItem
{
    public long Id { get; set; }

    public string? Name { get; set; }
}
