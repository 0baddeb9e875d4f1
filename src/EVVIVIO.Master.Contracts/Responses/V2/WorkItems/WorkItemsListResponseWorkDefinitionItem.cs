namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The work definition of a work item.
/// </summary>
public class WorkItemsListResponseWorkDefinitionItem
{
    public long Id { get; set; }

    public string? Name { get; set; }
}
