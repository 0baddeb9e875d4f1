namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// The work definitions of a list request.
/// </summary>
public record WorkListResponse(List<WorkListResponseItem> Items);
