namespace EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

/// <summary>
/// The schedulers of a list request.
/// </summary>
public record SchedulerListResponse(List<SchedulerListResponseItem> Items);
