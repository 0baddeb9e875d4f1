namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The work definition of a work item row.
/// </summary>
public class WorkItemsListWorkDefinitionItem
{
    public long Id { get; set; }

    public string Name { get; set; }
}
