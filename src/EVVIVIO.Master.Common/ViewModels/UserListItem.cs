namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A user as the user list of the API returns it, with role and group names.
/// </summary>
public class UserListItem
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string UserName { get; set; }

    public bool IsActive { get; set; }

    public string Email { get; set; }

    public List<string> UserRoleNames { get; set; }

    public List<string> UserGroupNames { get; set; }
}
