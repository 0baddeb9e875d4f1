namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The data queue of a work item row.
/// </summary>
public class WorkItemsListQueueItem
{
    public long Id { get; set; }

    public string Name { get; set; }
}
