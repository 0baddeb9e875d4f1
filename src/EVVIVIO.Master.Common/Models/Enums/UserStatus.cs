namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a user account.
/// </summary>
public enum UserStatus
{
    Active,
    Blocked,
    Locked,
}
