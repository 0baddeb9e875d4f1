using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// A user to create; roles by name, user groups by id.
/// </summary>
public class CreateUserRequest
{
    [Required]
    public string UserName { get; set; } = null!;

    public string? Email { get; set; }

    [Required]
    public string Password { get; set; } = null!;

    [Required]
    public string ConfirmPassword { get; set; } = null!;

    public List<string> UserRoles { get; set; } = [];

    public List<long> UserGroups { get; set; } = [];
}
