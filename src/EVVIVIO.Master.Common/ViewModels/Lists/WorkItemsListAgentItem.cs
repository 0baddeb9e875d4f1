namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The agent of a work item row.
/// </summary>
public class WorkItemsListAgentItem
{
    public long Id { get; set; }

    public string Name { get; set; }
}
