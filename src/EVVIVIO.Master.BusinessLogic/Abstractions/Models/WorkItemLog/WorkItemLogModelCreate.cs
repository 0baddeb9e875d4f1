namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkItemLog;

/// <summary>
/// The data of a new work item log entry (WorkItemLogsMappingProfile). No caller reads a member yet.
/// </summary>
public class WorkItemLogModelCreate
{
}
