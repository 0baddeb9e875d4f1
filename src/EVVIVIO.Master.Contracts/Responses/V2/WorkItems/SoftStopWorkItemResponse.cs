namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The answer to a soft stop: the work item's soft-stop flag is set.
/// </summary>
public record SoftStopWorkItemResponse(long Id, string Message, bool SoftStopFlag) : WorkItemResponseBase(Id, Message);
