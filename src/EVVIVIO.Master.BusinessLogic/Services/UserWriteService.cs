/*
 * Performs Identity writes the same way the read side does: each call opens its own DI scope
 * through RunAsync and resolves a UserManager there. Most operations go through WithUserAsync,
 * which loads the user by id and hands it to the action, or returns the result of
 * ClaimService.UserNotFound when the id matches nobody. Operations that set a password then pass
 * their IdentityResult through AfterPasswordSetAsync, which writes two claims through
 * IClaimService only on success. The claims are therefore written in separate steps after the
 * manager call has finished and its scope is gone.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Changes Identity users. A singleton: each call takes the user manager of its own scope. Setting
/// a password also records whether the user must change it and when it was set (user claims that
/// the password middleware reads from the sign-in cookie).
/// </summary>
public class UserWriteService : IUserWriteService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IClaimService _claimService;

    public UserWriteService(IServiceScopeFactory scopeFactory, IClaimService claimService)
    {
        _scopeFactory = scopeFactory;
        _claimService = claimService;
    }

    public async Task<IdentityResult> CreateAsync(MasterAppUser user, string password, bool passwordChangeRequired)
    {
        // user.Id is read only after CreateAsync has returned, so the claims go to the id the
        // created user ends up with.
        var result = await RunAsync(users => users.CreateAsync(user, password));
        return await AfterPasswordSetAsync(result, user.Id, passwordChangeRequired);
    }

    /// <summary>
    /// Stores the name, email and phone of the given (detached) user on the stored one.
    /// </summary>
    public Task<IdentityResult> UpdateAsync(MasterAppUser user) => WithUserAsync(user.Id, (users, stored) =>
    {
        // The stored user is looked up by user.Id, and only these three fields are copied from the
        // passed object; any other change on it is dropped.
        stored.UserName = user.UserName;
        stored.Email = user.Email;
        stored.PhoneNumber = user.PhoneNumber;
        return users.UpdateAsync(stored);
    });

    public Task<IdentityResult> AddToRolesAsync(string userId, IEnumerable<string> roles) =>
        WithUserAsync(userId, (users, user) => users.AddToRolesAsync(user, roles));

    public Task<IdentityResult> RemoveFromRolesAsync(string userId, IEnumerable<string> roles) =>
        WithUserAsync(userId, (users, user) => users.RemoveFromRolesAsync(user, roles));

    public Task<IdentityResult> AddLoginAsync(string userId, UserLoginInfo login) =>
        WithUserAsync(userId, (users, user) => users.AddLoginAsync(user, login));

    public Task<string> GeneratePasswordResetTokenAsync(string userId) => RunAsync(async users =>
    {
        // Unlike the WithUserAsync operations, an unknown id throws InvalidOperationException here
        // instead of returning a result.
        var user = await users.FindByIdAsync(userId) ?? throw new InvalidOperationException($"User {userId} does not exist.");
        return await users.GeneratePasswordResetTokenAsync(user);
    });

    public async Task<IdentityResult> ResetPasswordAsync(string userId, string token, string newPassword, bool changePasswordRequired)
    {
        var result = await WithUserAsync(userId, (users, user) => users.ResetPasswordAsync(user, token, newPassword));
        return await AfterPasswordSetAsync(result, userId, changePasswordRequired);
    }

    public async Task<IdentityResult> ChangePasswordAsync(string userId, string currentPassword, string newPassword, bool changePasswordRequired)
    {
        var result = await WithUserAsync(userId, (users, user) => users.ChangePasswordAsync(user, currentPassword, newPassword));
        return await AfterPasswordSetAsync(result, userId, changePasswordRequired);
    }

    public Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled) =>
        WithUserAsync(userId, (users, user) => users.SetLockoutEnabledAsync(user, enabled));

    public Task<IdentityResult> SetLockoutEndAsync(string userId, DateTimeOffset? lockoutEnd) =>
        WithUserAsync(userId, (users, user) => users.SetLockoutEndDateAsync(user, lockoutEnd));

    public Task<IdentityResult> AccessFailedAsync(string userId) =>
        WithUserAsync(userId, (users, user) => users.AccessFailedAsync(user));

    public Task<IdentityResult> ResetAccessFailedCountAsync(string userId) =>
        WithUserAsync(userId, (users, user) => users.ResetAccessFailedCountAsync(user));

    private async Task<IdentityResult> AfterPasswordSetAsync(IdentityResult result, string userId, bool passwordChangeRequired)
    {
        // A failed result is returned unchanged and leaves both claims as they were.
        if (result.Succeeded)
        {
            // bool.ToString gives "True" or "False", and that text is the value stored in the
            // claim.
            await _claimService.UpdateClaimAsync(userId, ClaimService.PasswordChangeRequiredClaimType, passwordChangeRequired.ToString());
            // The round-trip "O" format of a UTC DateTime ends in Z and parses back to the same
            // instant in any culture.
            await _claimService.UpdateClaimAsync(userId, ClaimService.LastPasswordChangeDateClaimType,
                DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        }

        return result;
    }

    private Task<IdentityResult> WithUserAsync(string userId, Func<UserManager<MasterAppUser>, MasterAppUser, Task<IdentityResult>> action) =>
        RunAsync(async users =>
        {
            var user = await users.FindByIdAsync(userId);
            // A missing user never reaches the action; the result of ClaimService.UserNotFound is
            // returned in its place.
            return user == null ? ClaimService.UserNotFound(userId) : await action(users, user);
        });

    private async Task<T> RunAsync<T>(Func<UserManager<MasterAppUser>, Task<T>> action)
    {
        // Awaiting inside the using keeps the scope and its user manager alive until the action
        // completes.
        using var scope = _scopeFactory.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>());
    }
}
