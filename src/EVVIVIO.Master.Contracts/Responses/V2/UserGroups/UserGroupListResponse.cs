namespace EVVIVIO.Master.Contracts.Responses.V2.UserGroups;

/// <summary>
/// The user groups of a list request.
/// </summary>
public record UserGroupListResponse(List<UserGroupListResponseItem> Items);
