namespace EVVIVIO.Master.Contracts.Responses.V2.Roles;

/// <summary>
/// The roles of a list request.
/// </summary>
public record RoleListResponse(List<RoleListResponseItem> Items);
