namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// An access group the user may use.
/// </summary>
public record AccessGroupResponseItem(long Id, string Name);
