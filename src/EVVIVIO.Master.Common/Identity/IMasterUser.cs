/*
 * The contract for the acting user: identity, role flags, permission and access group checks, and
 * the lists behind them. Services pass it to the database factory to scope queries and call
 * CheckAccessGroupAsync before writes. SystemMasterUser implements it by allowing everything.
 */
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// The signed-in user (or agent) of the current request, with its rights and access groups.
/// </summary>
public interface IMasterUser
{
    string? Id { get; }

    string? Login { get; }

    bool IsAdmin { get; }

    bool IsDeveloper { get; }

    Task<bool> HasPermissionAsync(PermissionEnum permission);

    Task<bool> CanModifyAsync(string objectName);

    Task<bool> CanSetAccessGroupsAsync(PermissionEnum permission);

    /// <summary>
    /// The record's group id may be null, and the required permission is optional.
    /// </summary>
    Task<bool> CheckAccessGroupAsync(long? recordAccessGroupId, PermissionEnum? requiredPermission = default);

    Task<UserLoginInfo?> GetADLoginByIdAsync();

    Task<List<long>> GetAccessGroupIdsAsync();

    Task<List<long>> GetAccessGroupIdsAsync(PermissionEnum permission);

    Task<Dictionary<long, string>> ListAvailableGroupsAsync();

    Task<(string, string)> GetDomainUserAsync();

    Task<List<PermissionEnum>> GetRolePermissionsAsync();

    Task<bool> CanChangeIsPrivateAsync(IPrivateItemModel model);

    Task<bool> UsesPrivateItemsAsync();

    HashSet<PatScope> GetUserTokenScopes();
}
