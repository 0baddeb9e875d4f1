/*
 * Writes user accounts through calls that return IdentityResult. These cover creation with a
 * password and a change-required flag, updates, role membership, external logins, password reset
 * and change, and lockout state and counters. Apart from create and update, users are addressed by
 * string id.
 */
using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserWriteService
{
    Task<IdentityResult> CreateAsync(MasterAppUser user, string password, bool passwordChangeRequired);

    Task<IdentityResult> UpdateAsync(MasterAppUser user);

    Task<IdentityResult> AddToRolesAsync(string userId, IEnumerable<string> roles);

    Task<IdentityResult> RemoveFromRolesAsync(string userId, IEnumerable<string> roles);

    Task<IdentityResult> AddLoginAsync(string userId, UserLoginInfo login);

    /// <summary>
    /// Produces the token that ResetPasswordAsync expects for the same user, so the two are called
    /// in that order.
    /// </summary>
    Task<string> GeneratePasswordResetTokenAsync(string userId);

    Task<IdentityResult> ResetPasswordAsync(string userId, string token, string newPassword, bool changePasswordRequired);

    Task<IdentityResult> ChangePasswordAsync(string userId, string currentPassword, string newPassword, bool changePasswordRequired);

    /// <summary>
    /// SetLockoutEnabledAsync switches lockout on or off, while SetLockoutEndAsync takes a nullable
    /// end time.
    /// </summary>
    Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled);

    Task<IdentityResult> SetLockoutEndAsync(string userId, DateTimeOffset? lockoutEnd);

    Task<IdentityResult> AccessFailedAsync(string userId);

    Task<IdentityResult> ResetAccessFailedCountAsync(string userId);
}
