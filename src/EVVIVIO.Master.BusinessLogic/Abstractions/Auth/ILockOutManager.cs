/*
 * Contract for account lockout: it reads a user's lock state and whether a temporary lock has
 * expired, sets the lockout flag and end time by user id, and handles a failed sign-in.
 */
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

public interface ILockOutManager
{
    bool IsLockedOut(MasterAppUser user);

    bool IsTemporaryLockoutExpired(MasterAppUser user);

    /// <summary>
    /// True when the account is held locked (the Identity lockout flag is off).
    /// </summary>
    bool IsLockoutEnabled(MasterAppUser user);

    Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled, DateTimeOffset? lockoutEnd);

    /// <summary>
    /// This overload sets no end time, and enabled defaults to true.
    /// </summary>
    Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled = true);

    Task<IdentityResult> SetLockoutEndAsync(string userId, DateTimeOffset? lockoutEnd);

    Task<HandleFailedLoginAttemptResult> HandleFailedLoginAttemptAsync(MasterAppUser user, SignInResult result, bool isAdAuth, AuthenticationContext context);
}
