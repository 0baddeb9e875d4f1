using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// The new values of a user; roles by name, user groups by id.
/// </summary>
public class UpdateMasterUserRequest
{
    [Required]
    public string UserName { get; set; } = null!;

    public string Email { get; set; } = null!;

    public List<string> UserRoles { get; set; } = [];

    public List<long> UserGroups { get; set; } = [];
}
