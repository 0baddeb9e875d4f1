using System.Collections.Concurrent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Cache;

/// <summary>
/// Permissions of each user, cached by user id: the permissions of the user's roles, and for each
/// access group reached through the user's user groups the permissions of the role on that link.
/// </summary>
public class MasterUserCacheService : IMasterUserCacheService
{
    /// <summary>
    /// A cached entry is rebuilt after this time even when nothing asked for an update.
    /// </summary>
    private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// The cancellation tokens of the running workflows, by schema id: one run of a schema at a
    /// time in this server process (the service is scoped, the runs outlive the requests).
    /// </summary>
    private static readonly ConcurrentDictionary<long, CancellationTokenSource> WorkflowTokens = new();

    private readonly IMemoryCacheService<MasterUserCache> _cache;
    private readonly IMasterDatabaseFactory _databaseFactory;

    public MasterUserCacheService(IMemoryCacheService<MasterUserCache> cache, IMasterDatabaseFactory databaseFactory)
    {
        _cache = cache;
        _databaseFactory = databaseFactory;
    }

    public async Task<MasterUserCache> GetOrCreateAsync(string userId)
    {
        return await _cache.GetAsync(userId) ?? await BuildAndStoreAsync(userId);
    }

    public Task UpdateAsync(Guid userId) => BuildAndStoreAsync(userId.ToString());

    public async Task UpdateAsync(IEnumerable<Guid> userIds)
    {
        foreach (var userId in userIds.Distinct())
        {
            await UpdateAsync(userId);
        }
    }

    public void Remove(string? userId)
    {
        if (userId != null)
        {
            _cache.RemoveAsync(userId).GetAwaiter().GetResult();
        }
    }

    public Task<CancellationTokenSource?> TryToAddWorkflowCancellationTokenAsync(long workflowSchemaId)
    {
        var source = new CancellationTokenSource();
        if (WorkflowTokens.TryAdd(workflowSchemaId, source))
        {
            return Task.FromResult<CancellationTokenSource?>(source);
        }

        source.Dispose();
        return Task.FromResult<CancellationTokenSource?>(null);
    }

    public void RemoveWorkflowCancellationToken(long workflowSchemaId)
    {
        if (WorkflowTokens.TryRemove(workflowSchemaId, out var source))
        {
            source.Dispose();
        }
    }

    public bool CancelWorkflow(long workflowSchemaId)
    {
        if (!WorkflowTokens.TryGetValue(workflowSchemaId, out var source))
        {
            return false;
        }

        source.Cancel();
        return true;
    }

    private async Task<MasterUserCache> BuildAndStoreAsync(string userId)
    {
        var cache = await BuildAsync(userId);
        await _cache.SetAsync(userId, cache, Lifetime);
        return cache;
    }

    private async Task<MasterUserCache> BuildAsync(string userId)
    {
        var roleIds = await _databaseFactory.QueryAsync<IdentityUserRole<string>, List<string>>(q => q
            .Where(r => r.UserId == userId).Select(r => r.RoleId).ToListAsync());
        var cache = new MasterUserCache { UserRolesPermissionList = await GetPermissionsAsync(roleIds) };

        // User groups hold user ids as GUIDs; any other id belongs to no user group.
        if (!Guid.TryParse(userId, out var userGuid))
        {
            return cache;
        }

        var links = await _databaseFactory.QueryAsync<AccessGroupToUserGroup, List<AccessGroupToUserGroup>>(q => q
            .Where(l => l.UserGroup.UserGroupUsers.Any(u => u.UserId == userGuid)).ToListAsync());
        var linkRoleIds = links.Select(l => l.RoleId.ToString()).Distinct().ToList();
        var permissionsByRole = new Dictionary<string, List<PermissionEnum>>();
        foreach (var roleId in linkRoleIds)
        {
            permissionsByRole[roleId] = await GetPermissionsAsync([roleId]);
        }

        // A user in several user groups linked to one access group has the permissions of all
        // their roles there.
        cache.AccessGroupPermissionsDict = links
            .GroupBy(l => l.AccessGroupId)
            .ToDictionary(g => g.Key, g => g.SelectMany(l => permissionsByRole[l.RoleId.ToString()]).Distinct().ToList());
        cache.UsesPrivateItems = await _databaseFactory.HasAnyAsync<UserGroup>(g =>
            g.UsePrivateItems && g.UserGroupUsers.Any(u => u.UserId == userGuid));
        return cache;
    }

    /// <summary>
    /// The permissions granted by the roles: their role claims of type RolePermission; the Admin role
    /// grants every permission.
    /// </summary>
    private async Task<List<PermissionEnum>> GetPermissionsAsync(List<string> roleIds)
    {
        if (await _databaseFactory.HasAnyAsync<MasterAppRole>(r => roleIds.Contains(r.Id) && r.Name == "Admin"))
        {
            return [.. Enum.GetValues<PermissionEnum>()];
        }

        var values = await _databaseFactory.QueryAsync<IdentityRoleClaim<string>, List<string?>>(q => q
            .Where(c => roleIds.Contains(c.RoleId) && c.ClaimType == RoleReadService.PermissionClaimType)
            .Select(c => c.ClaimValue).ToListAsync());
        return values
            .Select(v => Enum.TryParse<PermissionEnum>(v, out var permission) ? permission : (PermissionEnum?)null)
            .OfType<PermissionEnum>()
            .Distinct()
            .ToList();
    }
}
