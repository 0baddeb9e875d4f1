namespace EVVIVIO.Master.Contracts.Responses.V2.Hosts;

/// <summary>
/// The hosts of a list request.
/// </summary>
public record HostListResponse(List<HostListResponseItem> Items);
