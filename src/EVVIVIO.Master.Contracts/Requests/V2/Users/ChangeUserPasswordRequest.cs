using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// A new password for a user.
/// </summary>
public class ChangeUserPasswordRequest
{
    [Required]
    public string NewPassword { get; set; } = null!;

    public bool PasswordChangeRequired { get; set; }
}
