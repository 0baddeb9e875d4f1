/*
 * Answers authorization questions about the current principal: who it is, whether it counts as an
 * admin, and which permissions and access groups it holds. Identity data comes from the
 * ClaimsPrincipal, passed in directly or read from an identity provider. Role permissions,
 * per-access-group permissions and the private-items flag come from a per-user cache keyed by the
 * user Id, while admin group listings and agent checks query the database. Admin status
 * short-circuits most checks. The "UserGroupToAccessGroupPermissions" feature flag decides whether
 * access groups are filtered by a required permission or all of the user's groups count.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Infrastructure.UserAuth;

namespace Master.UserAuth;

public sealed class MasterUser : IMasterUser
{
    private readonly ClaimsPrincipal _identity;
    private readonly IUserReadService _userReadService;
    private readonly IClaimService _claimService;
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUserCacheService _masterUserCacheService;
    private readonly IFeatureManager _featureManager;

    /// <summary>
    /// Uses the principal given here rather than the identity provider's principal.
    /// </summary>
    public MasterUser(
        ClaimsPrincipal identity,
        IUserReadService userReadService,
        IMasterDatabaseFactory databaseFactory,
        IMasterUserCacheService masterUserCacheService,
        IIdentityProvider identityProvider,
        IClaimService claimService,
        IFeatureManager featureManager)
    {
        _userReadService = userReadService;
        _claimService = claimService;
        _featureManager = featureManager;
        _databaseFactory = databaseFactory;
        _masterUserCacheService = masterUserCacheService;
        _identity = identity;
    }

    /// <summary>
    /// The principal is read from the identity provider once, at construction, and that reference
    /// is kept for the life of this instance.
    /// </summary>
    public MasterUser(
        IUserReadService userReadService,
        IMasterDatabaseFactory masterDatabaseFactory,
        IMasterUserCacheService masterUserCacheService,
        IIdentityProvider identityProvider,
        IClaimService claimService,
        IFeatureManager featureManager)
    {
        _userReadService = userReadService;
        _claimService = claimService;
        _databaseFactory = masterDatabaseFactory;
        _masterUserCacheService = masterUserCacheService;
        _featureManager = featureManager;
        _identity = identityProvider.Principal;
    }

    private bool IsAuthenticated => _identity.IsApplicationAuthenticated();
    /// <summary>
    /// True only when a principal exists and its identity is authenticated under any scheme; Id and
    /// Login return null otherwise.
    /// </summary>
    private bool IsAuthenticatedByAnyScheme => _identity?.Identity is { IsAuthenticated: true };

    /// <summary>
    /// The NameIdentifier claim; this value is the cache key for most methods below, which return
    /// empty results when it is null.
    /// </summary>
    public string? Id => IsAuthenticatedByAnyScheme
        ? _identity?.FindFirstValue(ClaimTypes.NameIdentifier)
        : null;

    public string? Login => IsAuthenticatedByAnyScheme
        ? _identity?.FindFirstValue(ClaimTypes.Name)
        : null;

    private bool _isAdmin => _identity != null && _identity.IsInRole("Admin");
    private bool _isAgent => _identity?.IsAgent() == true;
    /// <summary>
    /// An agent principal counts as an admin, so agents bypass the permission and access-group
    /// checks below just as the Admin role does.
    /// </summary>
    public bool IsAdmin => _isAdmin || _isAgent;

    public bool IsDeveloper => _identity != null && _identity.IsInRole("Developer");

    public async Task<bool> HasPermissionAsync(PermissionEnum permission)
    {
        // The cache lookup runs before the admin check, so it happens for admins too; with no Id
        // the list is empty.
        var rolePermissions = await GetRolePermissionsAsync();
        return IsAdmin || rolePermissions.Contains(permission);
    }

    public async Task<bool> CanModifyAsync(string objectName)
    {
        // Permission names are matched as text: a name passes if it starts with objectName
        // (case-insensitive) and ends with Create, Update or Delete (case-sensitive). With
        // objectName "Event", a permission named EventTypeCreate would also match, because only
        // the prefix is compared.
        var rolePermissions = (await GetRolePermissionsAsync()).Select(s => s.ToString()).ToList();
        return IsAdmin || rolePermissions
            .Exists(w => w.StartsWith(objectName, StringComparison.OrdinalIgnoreCase)
                         && (w.EndsWith("Create", StringComparison.Ordinal)
                             || w.EndsWith("Update", StringComparison.Ordinal)
                             || w.EndsWith("Delete", StringComparison.Ordinal)));
    }

    /// <summary>
    /// Non-admins qualify when at least one access group is returned for the permission, so the
    /// feature flag's filtering applies here too.
    /// </summary>
    public async Task<bool> CanSetAccessGroupsAsync(PermissionEnum permission)
    {
        if (IsAdmin) return true;
        var accessGroups = await GetAccessGroupIdsAsync(permission);
        return accessGroups.Count > 0;
    }

    public async Task<bool> CheckAccessGroupAsync(long? recordAccessGroupId, PermissionEnum? requiredPermission = default)
    {
        // Checks run in order: admin, then a record with no access group (treated as
        // unrestricted), then hub agents, then the cached groups of a normal user.
        if (IsAdmin) return true;
        if (recordAccessGroupId == null) return true;
        // For a principal whose "target" claim is "hub", the identity name is parsed as an integer
        // agent id. The access groups of that agent's groups decide the result alone. A name that
        // does not parse falls through to the user cache path.
        if (_identity?.Claims.FirstOrDefault(f => f.Type == "target") is { Value: "hub" })
        {
            if (int.TryParse(_identity.Identity?.Name, out var agentId))
            {
                var agentGroups = await _databaseFactory.QueryAsync<AgentGroup, List<long>>(query => query
                    .Where(w => w.Agents.Any(a => a.Id == agentId))
                    .SelectMany(w => w.AccessGroups.Select(s => s.Id))
                    .ToListAsync());
                if (agentGroups.Contains(recordAccessGroupId.Value))
                {
                    return true;
                }

                return false;
            }
        }

        // Reaching this point assumes Id is set; the null-forgiving operator passes it to the
        // cache unchecked.
        var cache = await _masterUserCacheService.GetOrCreateAsync(Id!);
        var accessGroupPermissionsDict = cache.AccessGroupPermissionsDict;

        var isPermissionFeatureEnabled = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");
        // With the flag on and a permission given, only groups whose permission list contains it
        // count. Example: cache {5:[P], 7:[P,Q]} with Q required gives keys [7], so record group 5
        // is denied. With the flag off, or no permission given, both 5 and 7 pass.
        var keys = requiredPermission.HasValue && isPermissionFeatureEnabled
            ? accessGroupPermissionsDict
                .Where(w => w.Value.Contains(requiredPermission.Value))
                .Select(s => s.Key)
                .ToList()
            : accessGroupPermissionsDict
                .Select(s => s.Key)
                .ToList();

        return keys.Contains(recordAccessGroupId.Value);
    }

    public async Task<UserLoginInfo?> GetADLoginByIdAsync()
    {
        // Returns the first stored login from the "Active Directory" or "Kerberos" provider, or
        // null for unauthenticated principals.
        if (!IsAuthenticated || Id == null) return null;
        var logins = await _claimService.GetLoginsAsync(Id);
        return logins.FirstOrDefault(f => f.LoginProvider == "Active Directory" || f.LoginProvider == "Kerberos");
    }

    public async Task<List<long>> GetAccessGroupIdsAsync()
    {
        if (Id != null)
        {
            var cache = await _masterUserCacheService.GetOrCreateAsync(Id);
            var accessGroupPermissionsDict = cache.AccessGroupPermissionsDict;
            var keys = accessGroupPermissionsDict.Select(s => s.Key).ToList();
            return keys;
        }

        return new List<long>();
    }

    public async Task<List<long>> GetAccessGroupIdsAsync(PermissionEnum permission)
    {
        if (Id != null)
        {
            var cache = await _masterUserCacheService.GetOrCreateAsync(Id);
            var accessGroupPermissionsDict = cache.AccessGroupPermissionsDict;
            // With the flag off, every cached access group is returned regardless of the
            // permission asked for.
            if (await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions"))
            {
                accessGroupPermissionsDict = accessGroupPermissionsDict
                    .Where(w => w.Value.Contains(permission))
                    .ToDictionary(k => k.Key, v => v.Value);
            }

            var keys = accessGroupPermissionsDict.Select(s => s.Key).ToList();
            return keys;
        }

        return new List<long>();
    }

    public async Task<Dictionary<long, string>> ListAvailableGroupsAsync()
    {
        if (Id == null) return new Dictionary<long, string>();
        // Admins get every access group in the database as id→name; other users get only groups
        // linked through their user groups.
        if (IsAdmin)
        {
            var accessGroups = await _databaseFactory.QueryAsync<AccessGroup, Dictionary<long, string>>(
                query => query
                    .ToDictionaryAsync(k => k.Id, v => v.Name));
            return accessGroups;
        }

        var currentUserAccessGroups = await DictionaryCurrentUserAccessGroupsAsync();
        return currentUserAccessGroups;
    }


    public async Task<(string, string)> GetDomainUserAsync()
    {
        var adLogin = await GetADLoginByIdAsync();
        if (adLogin == null || string.IsNullOrEmpty(adLogin.ProviderDisplayName))
        {
            return (string.Empty, string.Empty);
        }

        // A display name without a backslash is returned as the user part with an empty domain.
        if (!adLogin.ProviderDisplayName.Contains(@"\"))
        {
            return (string.Empty, adLogin.ProviderDisplayName);
        }

        string[] substrings = adLogin.ProviderDisplayName.Split('\\');
        return (substrings[0], substrings[1]);
    }

    #region [ Helpers ]

    private async Task<Dictionary<long, string>> DictionaryCurrentUserAccessGroupsAsync()
    {
        // Only a Guid-shaped Id can match UserGroupUsers.UserId; any other Id yields an empty
        // dictionary.
        if (Guid.TryParse(Id, out var userGuid))
        {
            var currentUserAccessGroups = await _databaseFactory.QueryAsync<UserGroup, List<AccessGroupModel>>(query => query
                    .Where(w => w.UserGroupUsers != null && w.UserGroupUsers.Any(a => a.UserId == userGuid))
                    .SelectMany(x => x.AccessGroupToUserGroups)
                    .Select(x => new AccessGroupModel(x))
                    .ToListAsync(),
                QueryInclude<UserGroup>.Define(x => x
                    .Include(i => i.UserGroupUsers)
                    .Include(i => i.AccessGroupToUserGroups)
                    .ThenInclude(i => i.AccessGroup)));

            // The same access group can be linked through several user groups, so duplicates are
            // removed by AccessGroupId first; ToDictionary would throw on a repeated key.
            return currentUserAccessGroups
                .Distinct(new AccessGroupModelEqualityComparer())
                .ToDictionary(p => p.AccessGroupId, p => p.AccessGroupName);
        }

        return new Dictionary<long, string>();
    }

    public async Task<List<PermissionEnum>> GetRolePermissionsAsync()
    {
        if (Id == null)
        {
            return [];
        }

        // Returns the cached list instance itself.
        var cache = await _masterUserCacheService.GetOrCreateAsync(Id);
        return cache.UserRolesPermissionList;
    }

    private sealed class AccessGroupModel
    {
        /// <summary>
        /// Reading AccessGroup.Name needs the link's AccessGroup loaded, which the ThenInclude in
        /// the query above provides.
        /// </summary>
        public AccessGroupModel(AccessGroupToUserGroup accessGroupToUserGroup)
        {
            AccessGroupId = accessGroupToUserGroup.AccessGroupId;
            AccessGroupName = accessGroupToUserGroup.AccessGroup.Name;
        }

        public long AccessGroupId { get; set; }
        public string AccessGroupName { get; set; }
    }

    /// <summary>
    /// Two models are equal when their AccessGroupIds match; the name is not compared.
    /// </summary>
    private sealed class AccessGroupModelEqualityComparer : IEqualityComparer<AccessGroupModel>
    {
        public bool Equals(AccessGroupModel x, AccessGroupModel y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.AccessGroupId == y.AccessGroupId;
        }

        public int GetHashCode(AccessGroupModel obj)
        {
            return HashCode.Combine(obj.AccessGroupId, obj.AccessGroupName);
        }
    }

    public async Task<bool> CanChangeIsPrivateAsync(IPrivateItemModel model)
    {
        // Items without a recorded creator can never be toggled, even by admins.
        if (string.IsNullOrEmpty(model.CreatedBy)) return false;
        if (IsAdmin) return true;

        var createdBy = await _userReadService.FindByIdAsync(model.CreatedBy);
        if (createdBy == null) return false;

        // This cache is the creator's, not the current user's: the creator must use private items,
        // and then only the creator (Id compared case-insensitively) may change the flag.
        var cache = await _masterUserCacheService.GetOrCreateAsync(model.CreatedBy);

        if (!cache.UsesPrivateItems) return false;
        return model.CreatedBy.Equals(Id, StringComparison.OrdinalIgnoreCase);
    }

    public async Task<bool> UsesPrivateItemsAsync()
    {
        // Id is passed to the cache without a null check.
        var cache = await _masterUserCacheService.GetOrCreateAsync(Id);
        return cache.UsesPrivateItems;
    }

    public HashSet<PatScope> GetUserTokenScopes()
    {
        // Each "pat_scope" claim value that parses as a PatScope name or number is added. Values
        // that don't parse are skipped, and repeats collapse in the set. A null principal gives an
        // empty set.
        var scopes = _identity?.FindAll("pat_scope");
        var result = new HashSet<PatScope>();

        foreach (var scope in scopes ?? Array.Empty<Claim>())
        {
            if (Enum.TryParse<PatScope>(scope.Value, out var parsed))
            {
                result.Add(parsed);
            }
        }

        return result;
    }

    #endregion
}
