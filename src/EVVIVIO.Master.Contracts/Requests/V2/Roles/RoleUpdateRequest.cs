using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Roles;

/// <summary>
/// The new name and permissions (PermissionEnum names) of a role.
/// </summary>
public class RoleUpdateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public List<string> Permissions { get; set; } = [];
}
