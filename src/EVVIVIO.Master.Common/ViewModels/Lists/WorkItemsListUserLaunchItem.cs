namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The user who launched a work item.
/// </summary>
public class WorkItemsListUserLaunchItem
{
    public string Id { get; set; }

    public string Name { get; set; }
}
