namespace EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

/// <summary>
/// The parameters of a list request.
/// </summary>
public record RpaParameterListResponse(List<RpaParameterListResponseItem> Items);
