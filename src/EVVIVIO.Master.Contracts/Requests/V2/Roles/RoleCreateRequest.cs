using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Roles;

/// <summary>
/// A role to create with its permissions (PermissionEnum names).
/// </summary>
public class RoleCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public List<string> Permissions { get; set; } = [];
}
