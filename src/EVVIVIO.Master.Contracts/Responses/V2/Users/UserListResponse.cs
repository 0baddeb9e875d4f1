namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// The users of a list request.
/// </summary>
public record UserListResponse(List<UserListResponseItem> Items);
