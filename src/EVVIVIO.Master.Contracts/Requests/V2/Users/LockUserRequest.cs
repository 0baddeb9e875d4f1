using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// The status to give a user (Locked or Active) and why.
/// </summary>
public class LockUserRequest
{
    [Required]
    public UserStatus? UserStatus { get; set; }

    public string? Comment { get; set; }
}
