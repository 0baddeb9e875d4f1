namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// A page of work items and the number of items that match in total.
/// </summary>
public record WorkItemListResponse(List<WorkItemListResponseItem> Items, long Total);
