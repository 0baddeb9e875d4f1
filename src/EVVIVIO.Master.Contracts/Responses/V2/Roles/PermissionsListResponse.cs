namespace EVVIVIO.Master.Contracts.Responses.V2.Roles;

/// <summary>
/// The permission names a role can be given.
/// </summary>
public class PermissionsListResponse
{
    public List<string> Permissions { get; set; } = [];
}
