namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// The answer to an action on a work item: its id and what was done.
/// </summary>
public record WorkItemResponseBase(long Id, string Message);
