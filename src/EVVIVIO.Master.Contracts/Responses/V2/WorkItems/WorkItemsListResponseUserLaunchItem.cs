namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The user who launched a work item.
/// </summary>
public class WorkItemsListResponseUserLaunchItem
{
    public string Id { get; set; } = null!;

    public string? Name { get; set; }
}
