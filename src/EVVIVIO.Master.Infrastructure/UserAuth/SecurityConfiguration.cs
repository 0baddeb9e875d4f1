namespace EVVIVIO.Master.Infrastructure.UserAuth;

/// <summary>
/// Sign-in and session rules, bound from the "SecurityConfiguration" configuration section.
/// Zero turns the matching time limit off where callers say so.
/// </summary>
public class SecurityConfiguration
{
    public bool ActiveDirectoryOnly { get; set; }

    public bool OnlyOneRoleForUser { get; set; }

    /// <summary>
    /// Lifetime of issued API tokens and the inactivity time after which a session is ended.
    /// </summary>
    public int ExpirationTimeMinutes { get; set; }

    public int SessionActivityTimeoutMinutes { get; set; }

    public int MaxFailedLoginAttempts { get; set; }

    public int UserLockoutMinutes { get; set; }

    public int PasswordExpirationDays { get; set; }

    public int InactiveDays { get; set; }
}
