namespace EVVIVIO.Master.Contracts.Responses.V2.Agents;

/// <summary>
/// The agents of a list request.
/// </summary>
public record AgentListResponse(List<AgentListResponseItem> Items);
