/*
 * Manages users through the identity UserManager and the user write service: listing, lock and
 * unlock, password reset, create, update, delete, and linking or unlinking external sign-ins. List
 * rows are built in memory from four queries (users, user roles, role names, group memberships)
 * joined by user id, then searched, filtered, sorted and paged. Group membership is set by one
 * helper that deletes and inserts memberships and then rebuilds the user's cache. Each external
 * sign-in goes with a claim of its own type set to "True" or "False".
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterAuth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Users as the API manages them: list, create, change, lock, password, external sign-ins, delete.
/// </summary>
public class UserListService : IUserListService
{
    /// <summary>
    /// Login provider names stored with the user's logins; the password check and the sign-in
    /// methods compare against them exactly.
    /// </summary>
    private const string ActiveDirectoryProvider = "Active Directory";
    private const string KerberosProvider = "Kerberos";
    private const string OpenIdProvider = "OpenID";

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly UserManager<MasterAppUser> _userManager;
    private readonly IUserWriteService _userWriteService;
    private readonly IAdminHistoryListService _adminHistory;
    private readonly IEmployeeCardService _employeeCardService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMasterUserCacheService _userCacheService;

    public UserListService(IMasterDatabaseFactory databaseFactory, UserManager<MasterAppUser> userManager, IUserWriteService userWriteService,
        IAdminHistoryListService adminHistory, IEmployeeCardService employeeCardService, IUserSettingsService userSettingsService,
        IMasterUserCacheService userCacheService)
    {
        _databaseFactory = databaseFactory;
        _userManager = userManager;
        _userWriteService = userWriteService;
        _adminHistory = adminHistory;
        _employeeCardService = employeeCardService;
        _userSettingsService = userSettingsService;
        _userCacheService = userCacheService;
    }

    public async Task<ListItemsResult<UserListItem>> ListAsync(UserListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Every user is read and turned into a row before filtering and paging, so these run in
        // memory.
        var rows = await RowsAsync(null);
        return await rows.AsQueryable()
            .SearchAll(filters).Filter(filters)
            .Sort(sorters, nameof(UserListItem.UserName))
            .ToPageAsync(skip, take);
    }

    /// <summary>
    /// Null when no user has this id.
    /// </summary>
    public async Task<UserListItem?> GetByIdAsync(Guid userId) => (await RowsAsync(userId.ToString())).FirstOrDefault();

    public Task<UserLockoutResult> LockUser(Guid userId, string? comment) => SetEnabledAsync(userId, false, comment);

    public Task<UserLockoutResult> UnlockUser(Guid userId, string? comment) => SetEnabledAsync(userId, true, comment);

    /// <summary>
    /// Refused for users who sign in through the directory: their password is kept there.
    /// </summary>
    public async Task<ChangeUserPasswordResult> UpdateUserPassword(Guid userId, string newPassword, bool passwordChangeRequired)
    {
        // Unknown ids return UserNotFound rather than throwing.
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return new ChangeUserPasswordResult.UserNotFound();
        }

        // A user with an Active Directory or Kerberos login gets OperationForbidden; OpenID users
        // may still have a password set.
        if ((await _userManager.GetLoginsAsync(user)).Any(l => l.LoginProvider is ActiveDirectoryProvider or KerberosProvider))
        {
            return new ChangeUserPasswordResult.OperationForbidden(IdentityResult.Failed(new IdentityError
            {
                Code = "DirectoryUser", Description = "The password of a directory user is kept in the directory.",
            }));
        }

        // A reset token is made and used at once, so the new password is set without the old one.
        var token = await _userWriteService.GeneratePasswordResetTokenAsync(user.Id);
        var result = await _userWriteService.ResetPasswordAsync(user.Id, token, newPassword, passwordChangeRequired);
        return result.Succeeded ? new ChangeUserPasswordResult.PasswordChanged() : new ChangeUserPasswordResult.OperationFailed(result);
    }

    public async Task<MasterUserOperationResult> CreateMasterUser(MasterUserModel model)
    {
        var user = new MasterAppUser { UserName = model.UserName, Email = model.Email };
        // Roles are added only when creation succeeds; groups, the employee card and the history
        // entry follow only when both steps succeed.
        var result = await _userWriteService.CreateAsync(user, model.Password, false);
        if (result.Succeeded)
        {
            result = await _userWriteService.AddToRolesAsync(user.Id, model.UserRoles.Distinct());
        }

        if (!result.Succeeded)
        {
            return new MasterUserOperationResult.Failed(result);
        }

        // The user id is a string in the identity store and a Guid in the group tables, hence the
        // parse.
        await SetUserGroupsAsync(Guid.Parse(user.Id), model.UserGroups);
        await _employeeCardService.CreateEmptyEmployeeCardAsync(user.Id);
        await _adminHistory.AddHistory(user, "Create user", true);
        return new MasterUserOperationResult.Succeed(user);
    }

    public async Task<MasterUserOperationResult> FullUpdateUser(Guid userId, MasterUserUpdateModel model)
    {
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return UserNotFound(userId);
        }

        user.UserName = model.UserName;
        user.Email = model.Email;
        // Roles are read after the update; each later step runs only if the one before succeeded.
        var result = await _userManager.UpdateAsync(user);
        var roles = await _userManager.GetRolesAsync(user);
        if (result.Succeeded)
        {
            // With current roles A, B and requested B, C: A is removed here and C is added below,
            // and B is left alone.
            result = await _userManager.RemoveFromRolesAsync(user, roles.Except(model.UserRoles));
        }

        if (result.Succeeded)
        {
            result = await _userManager.AddToRolesAsync(user, model.UserRoles.Distinct().Except(roles));
        }

        if (!result.Succeeded)
        {
            return new MasterUserOperationResult.Failed(result);
        }

        // Reached only when the update and both role steps succeeded.
        await SetUserGroupsAsync(userId, model.UserGroups);
        return new MasterUserOperationResult.Succeed(user);
    }

    public async Task<MasterUserOperationResult> DeleteMasterUser(Guid userId)
    {
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return UserNotFound(userId);
        }

        // If the identity delete fails, nothing else is removed.
        var result = await _userManager.DeleteAsync(user);
        if (!result.Succeeded)
        {
            return new MasterUserOperationResult.Failed(result);
        }

        // An empty list deletes all of the user's memberships and rebuilds the cache for the user
        // before the entry is dropped below.
        await SetUserGroupsAsync(userId, []);
        await _adminHistory.DeleteHistory(user.Id);
        await _employeeCardService.DeleteEmployeeCardAsync(user.Id);
        await _userSettingsService.RemoveAsync(userId);
        _userCacheService.Remove(user.Id);
        return new MasterUserOperationResult.Succeed(user);
    }

    public Task<MasterUserOperationResult> AddActiveDirectoryAuth(Guid userId, MasterAuthModel authInfo) =>
        AddAuthAsync(userId, ActiveDirectoryProvider, "ActiveDirectoryAuthentication", authInfo);

    public Task<MasterUserOperationResult> AddKerberosAuth(Guid userId, MasterAuthModel authInfo) =>
        AddAuthAsync(userId, KerberosProvider, "Kerberos", authInfo);

    public Task<MasterUserOperationResult> AddOpenIdAuth(Guid userId, MasterAuthModel authInfo) =>
        AddAuthAsync(userId, OpenIdProvider, "OpenIDAuthentication", authInfo);

    public Task<MasterUserOperationResult> RemoveActiveDirectoryAuth(Guid userId) => RemoveAuthAsync(userId, ActiveDirectoryProvider, "ActiveDirectoryAuthentication");

    public Task<MasterUserOperationResult> RemoveKerberosAuth(Guid userId) => RemoveAuthAsync(userId, KerberosProvider, "Kerberos");

    public Task<MasterUserOperationResult> RemoveOpenIdAuth(Guid userId) => RemoveAuthAsync(userId, OpenIdProvider, "OpenIDAuthentication");

    /// <summary>
    /// Links the external sign-in (one per provider) and marks it in the user's claim of that kind.
    /// </summary>
    private async Task<MasterUserOperationResult> AddAuthAsync(Guid userId, string provider, string claimType, MasterAuthModel authInfo)
    {
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return UserNotFound(userId);
        }

        // Only one login per provider: a second one fails with LoginAlreadyAssociated and nothing
        // is added.
        if ((await _userManager.GetLoginsAsync(user)).Any(l => l.LoginProvider == provider))
        {
            return new MasterUserOperationResult.Failed(IdentityResult.Failed(new IdentityError
            {
                Code = "LoginAlreadyAssociated", Description = $"The user already signs in through {provider}.",
            }));
        }

        // Kerberos keys are stored lowercased; other providers keep the external id as given. The
        // key also serves as the login's display name.
        var key = provider == KerberosProvider ? authInfo.ExternalProviderUserId.ToLowerInvariant() : authInfo.ExternalProviderUserId;
        var result = await _userManager.AddLoginAsync(user, new UserLoginInfo(provider, key, key));
        if (result.Succeeded)
        {
            // The claim is set only once the login is added.
            result = await SetClaimAsync(user, claimType, true);
        }

        return result.Succeeded ? new MasterUserOperationResult.Succeed(user) : new MasterUserOperationResult.Failed(result);
    }

    private async Task<MasterUserOperationResult> RemoveAuthAsync(Guid userId, string provider, string claimType)
    {
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return UserNotFound(userId);
        }

        var result = IdentityResult.Success;
        // Removes every login of the provider, stopping at the first failure before the claim is
        // touched.
        foreach (var login in (await _userManager.GetLoginsAsync(user)).Where(l => l.LoginProvider == provider))
        {
            result = await _userManager.RemoveLoginAsync(user, login.LoginProvider, login.ProviderKey);
            if (!result.Succeeded)
            {
                return new MasterUserOperationResult.Failed(result);
            }
        }

        // The claim is set to "False", not removed; with no login of that provider this still runs
        // and succeeds.
        result = await SetClaimAsync(user, claimType, false);
        return result.Succeeded ? new MasterUserOperationResult.Succeed(user) : new MasterUserOperationResult.Failed(result);
    }

    private async Task<IdentityResult> SetClaimAsync(MasterAppUser user, string claimType, bool value)
    {
        // bool.ToString gives "True" or "False" as the claim value.
        var claim = new Claim(claimType, value.ToString());
        var existing = (await _userManager.GetClaimsAsync(user)).FirstOrDefault(c => c.Type == claimType);
        // The first claim of the type, if any, is replaced; otherwise one is added.
        return existing == null ? await _userManager.AddClaimAsync(user, claim) : await _userManager.ReplaceClaimAsync(user, existing, claim);
    }

    private async Task<UserLockoutResult> SetEnabledAsync(Guid userId, bool enabled, string? comment)
    {
        if (await _userManager.FindByIdAsync(userId.ToString()) is not { } user)
        {
            return new UserLockoutResult.UserNotFound();
        }

        // Here LockoutEnabled true means the user is active (see IsActive in RowsAsync), so
        // locking clears it and unlocking sets it.
        var result = await _userManager.SetLockoutEnabledAsync(user, enabled);
        if (!result.Succeeded)
        {
            return new UserLockoutResult.OperationFailed();
        }

        if (enabled)
        {
            // Unlocking also clears any lockout end, so an earlier lockout time does not keep the
            // user inactive.
            await _userManager.SetLockoutEndDateAsync(user, null);
        }

        // With no comment the history gets "Unlocked" or "Locked".
        await _adminHistory.AddHistory(user, comment ?? (enabled ? "Unlocked" : "Locked"), enabled);
        return new UserLockoutResult.OperationSucceeded();
    }

    /// <summary>
    /// Makes the user a member of exactly the given user groups.
    /// </summary>
    private async Task SetUserGroupsAsync(Guid userId, List<long> userGroupIds)
    {
        // Current memberships are read outside the transaction; the difference with the wanted
        // list drives the deletes and inserts.
        var current = await _databaseFactory.QueryAsync<UserGroupUser, List<long>>(q => q.Where(u => u.UserId == userId).Select(u => u.UserGroupId).ToListAsync());
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // With current groups 1, 2 and wanted 2, 3, 3: group 1 is deleted here and group 3 is
            // inserted once below.
            foreach (var groupId in current.Except(userGroupIds))
            {
                db.Delete((await db.FindAsync<UserGroupUser>(u => u.UserId == userId && u.UserGroupId == groupId))!);
            }

            foreach (var groupId in userGroupIds.Distinct().Except(current))
            {
                db.Insert(new UserGroupUser { UserId = userId, UserGroupId = groupId });
            }

            await db.CommitAsync();
        });
        // Rebuilt once after the commit, whatever changed.
        await _userCacheService.UpdateAsync(userId);
    }

    private async Task<List<UserListItem>> RowsAsync(string? userId)
    {
        // A null id reads every user; an id reads at most one.
        var users = await _databaseFactory.QueryAsync<MasterAppUser>(q => q.Where(u => userId == null || u.Id == userId).ToListAsync());
        // All user-role pairs are read, even for a single user, and joined in memory.
        var roles = await _databaseFactory.QueryAsync<IdentityUserRole<string>, List<KeyValuePair<string, string>>>(async q =>
            (await q.Select(r => new { r.UserId, r.RoleId }).ToListAsync())
            .Select(r => new KeyValuePair<string, string>(r.UserId, r.RoleId)).ToList());
        var roleNames = await _databaseFactory.QueryAsync<MasterAppRole, Dictionary<string, string>>(q => q.ToDictionaryAsync(r => r.Id, r => r.Name ?? r.Id));
        var groups = await _databaseFactory.QueryAsync<UserGroupUser, List<UserGroupUser>>(q => q.ToListAsync(), q => q.Include(u => u.UserGroup));
        // Role ids become names; a role id with no role row is shown as the id itself.
        var rolesOfUsers = roles.ToLookup(r => r.Key, r => roleNames.GetValueOrDefault(r.Value, r.Value));
        // Group user ids are Guids and user ids are strings, so the key is the Guid's string form.
        var groupsOfUsers = groups.ToLookup(g => g.UserId.ToString(), g => g.UserGroup.Name);
        return users.Select(u => new UserListItem
        {
            Id = u.Id,
            Name = u.UserName!,
            UserName = u.UserName!,
            Email = u.Email!,
            IsActive = u.LockoutEnabled && (u.LockoutEnd == null || u.LockoutEnd <= DateTimeOffset.UtcNow),
            UserRoleNames = rolesOfUsers[u.Id].Order().ToList(),
            UserGroupNames = groupsOfUsers[u.Id].Order().ToList(),
        }).ToList();
    }

    /// <summary>
    /// Shared failure result for unknown user ids in the operations that return
    /// MasterUserOperationResult.
    /// </summary>
    private static MasterUserOperationResult.Failed UserNotFound(Guid userId) =>
        new(IdentityResult.Failed(new IdentityError { Code = "UserNotFound", Description = $"User {userId} does not exist." }));
}
