namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// A role of a user, by name.
/// </summary>
public record UserRoleResponseItem(string Name);
