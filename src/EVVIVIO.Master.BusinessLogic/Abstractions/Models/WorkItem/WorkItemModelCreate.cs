namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkItem;

/// <summary>
/// The data of a new work item (WorkItemsMappingProfile). No caller reads a member yet.
/// </summary>
public class WorkItemModelCreate
{
}
