namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// A user group of a user, by name.
/// </summary>
public record UserGroupResponseItem(string Name);
