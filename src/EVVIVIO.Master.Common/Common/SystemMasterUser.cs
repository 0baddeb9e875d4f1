/*
 * Implements IMasterUser as a user that is allowed everything. Every permission, modify and access
 * group check resolves to true and the role holds every permission, while identity lookups give
 * null or empty values.
 */
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.Common.Common;

/// <summary>
/// The program itself as the user of background work (scheduled starts, jobs): it sees every
/// access group and has every permission, but is no person, so it has no directory login or token.
/// </summary>
public sealed class SystemMasterUser : IMasterUser
{
    public const string SystemLogin = "system";

    private SystemMasterUser()
    {
    }

    /// <summary>
    /// Each call returns a new instance, and the private constructor makes this the only way to get
    /// one.
    /// </summary>
    public static IMasterUser Create() => new SystemMasterUser();

    /// <summary>
    /// There is no user id, so records that store the launching user's id get null, while the login
    /// reads "system".
    /// </summary>
    public string? Id => null;

    public string? Login => SystemLogin;

    public bool IsAdmin => true;

    public bool IsDeveloper => false;

    public Task<bool> HasPermissionAsync(PermissionEnum permission) => Task.FromResult(true);

    public Task<bool> CanModifyAsync(string objectName) => Task.FromResult(true);

    public Task<bool> CanSetAccessGroupsAsync(PermissionEnum permission) => Task.FromResult(true);

    public Task<bool> CheckAccessGroupAsync(long? recordAccessGroupId, PermissionEnum? requiredPermission = default) => Task.FromResult(true);

    public Task<UserLoginInfo?> GetADLoginByIdAsync() => Task.FromResult<UserLoginInfo?>(null);

    /// <summary>
    /// The group lists stay empty even though every group check passes.
    /// </summary>
    public Task<List<long>> GetAccessGroupIdsAsync() => Task.FromResult(new List<long>());

    public Task<List<long>> GetAccessGroupIdsAsync(PermissionEnum permission) => Task.FromResult(new List<long>());

    public Task<Dictionary<long, string>> ListAvailableGroupsAsync() => Task.FromResult(new Dictionary<long, string>());

    public Task<(string, string)> GetDomainUserAsync() => Task.FromResult((string.Empty, string.Empty));

    /// <summary>
    /// Every value of PermissionEnum.
    /// </summary>
    public Task<List<PermissionEnum>> GetRolePermissionsAsync() => Task.FromResult(Enum.GetValues<PermissionEnum>().ToList());

    public Task<bool> CanChangeIsPrivateAsync(IPrivateItemModel model) => Task.FromResult(true);

    public Task<bool> UsesPrivateItemsAsync() => Task.FromResult(false);

    public HashSet<PatScope> GetUserTokenScopes() => [];
}
