namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// A user of the list with its state, roles and user groups.
/// </summary>
public class UserListResponseItem
{
    public string Id { get; set; } = null!;

    public string UserName { get; set; } = null!;

    public string? Email { get; set; }

    public bool IsActive { get; set; }

    public List<UserRoleResponseItem> UserRoles { get; set; } = [];

    public List<UserGroupResponseItem> UserGroups { get; set; } = [];
}
