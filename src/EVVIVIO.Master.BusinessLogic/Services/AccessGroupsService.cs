/*
 * Manages access groups through the database factory, with reads for lists, details and existence
 * and transactional create, update, delete and link edits. The list query lives in the static Rows
 * so the export service can reuse it. After a change to user group links or a group deletion is
 * committed, the cached permissions of the affected users are updated; those users are found from
 * user group memberships. Before deleting, the service checks every restricted entity type with a
 * generic record check invoked through reflection.
 */
using System.Reflection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Access groups with their user group links (each with the role its members have in the group)
/// and agent groups. A change of the user group links rebuilds the permission caches of the users
/// of those user groups.
/// </summary>
public class AccessGroupsService : IAccessGroupsService
{
    /// <summary>
    /// Every concrete class in the AccessGroup namespace of its assembly that implements
    /// IRestrictedEntity, found once when the type loads. A new restricted entity class there joins
    /// the delete check without further code.
    /// </summary>
    private static readonly Type[] RestrictedEntityTypes = typeof(AccessGroup).Assembly.GetTypes()
        .Where(t => t is { IsClass: true, IsAbstract: false } && t.Namespace == typeof(AccessGroup).Namespace
                    && typeof(IRestrictedEntity).IsAssignableFrom(t))
        .ToArray();

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUserCacheService _userCacheService;

    public AccessGroupsService(IMasterDatabaseFactory databaseFactory, IMasterUserCacheService userCacheService)
    {
        _databaseFactory = databaseFactory;
        _userCacheService = userCacheService;
    }

    public Task<Dictionary<long, string>> ListAsync() =>
        _databaseFactory.QueryAsync<AccessGroup, Dictionary<long, string>>(q => q.OrderBy(g => g.Name).ToDictionaryAsync(g => g.Id, g => g.Name));

    /// <summary>
    /// Dates are shifted by the offset in hours after paging, e.g. an offset of -2 moves 14:00 to
    /// 12:00.
    /// </summary>
    public async Task<ListItemsResult<AccessGroupListItem>> ListAllAsync(AccessGroupListFilter? filter, IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset, int skip, int take)
    {
        var page = await _databaseFactory.QueryAsync<AccessGroup, ListItemsResult<AccessGroupListItem>>(q => Rows(q, filter, sorters).ToPageAsync(skip, take));
        foreach (var row in page.Items)
        {
            row.CreatedOn = row.CreatedOn.AddHours(timeZoneOffset);
            row.ModifiedOn = row.ModifiedOn?.AddHours(timeZoneOffset);
        }

        return page;
    }

    internal static IQueryable<AccessGroupListItem> Rows(IQueryable<AccessGroup> groups, AccessGroupListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // The projection comes first, so search, filter and sort work on list item columns.
        return groups
            .Select(g => new AccessGroupListItem { Id = g.Id, Name = g.Name, Description = g.Description!, CreatedOn = g.CreatedOn, ModifiedOn = g.ModifiedOn })
            .SearchAll(filter).Filter(filter)
            .Sort(sorters, nameof(AccessGroupListItem.Id));
    }

    /// <summary>
    /// Returns the same loaded graph as FindWithUserGroupsAsync, with user group links and agent
    /// groups included.
    /// </summary>
    public Task<AccessGroup?> FindAsync(long id) => FindWithUserGroupsAsync(id);

    public Task<AccessGroup?> FindWithUserGroupsAsync(long id) =>
        _databaseFactory.GetByIdAsync<AccessGroup>(id, q => q
            .Include(g => g.AccessGroupToUserGroups).ThenInclude(l => l.UserGroup)
            .Include(g => g.AgentGroups));

    public async Task<GroupDetailsModel?> GetGroupDetailsAsync(long id)
    {
        var group = await FindWithUserGroupsAsync(id);
        if (group == null)
        {
            return null;
        }

        // Role ids are Guids on the links but strings on the role table, so both sides are
        // compared as strings. A link whose role is not found shows an empty role name.
        var roleIds = group.AccessGroupToUserGroups.Select(l => l.RoleId.ToString()).ToList();
        var roleNames = await _databaseFactory.QueryAsync<MasterAppRole, Dictionary<string, string>>(q => q
            .Where(r => roleIds.Contains(r.Id)).ToDictionaryAsync(r => r.Id, r => r.Name ?? string.Empty));
        return new GroupDetailsModel
        {
            AccessGroup = group,
            UserGroups = group.AccessGroupToUserGroups
                .OrderBy(l => l.UserGroup.Name)
                .Select(l => new UserGroupDetailsModel
                {
                    Id = (int)l.UserGroupId,
                    Name = l.UserGroup.Name,
                    RoleName = roleNames.GetValueOrDefault(l.RoleId.ToString(), string.Empty),
                })
                .ToList(),
            AgentGroups = group.AgentGroups.OrderBy(a => a.Name).ToList(),
        };
    }

    public Task<bool> CheckIfExistsAsync(long id) => _databaseFactory.HasAnyAsync<AccessGroup>(g => g.Id == id);

    public async Task<AccessGroup> CreateAsync(AccessGroup accessGroup)
    {
        // The creation time is stamped in UTC before the insert, and the same instance is returned
        // after the commit.
        accessGroup.CreatedOn = DateTime.UtcNow;
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(accessGroup);
            await db.CommitAsync();
        });
        return accessGroup;
    }

    public Task UpdateAsync(AccessGroup accessGroup) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        // Only name and description are copied from the argument, and the modification time is
        // set; other fields of the stored row are kept.
        var stored = await db.FindAsync<AccessGroup>(g => g.Id == accessGroup.Id)
                     ?? throw new ItemNotFoundException($"Access group {accessGroup.Id} does not exist.");
        stored.Name = accessGroup.Name;
        stored.Description = accessGroup.Description;
        stored.ModifiedOn = DateTime.UtcNow;
        await db.CommitAsync();
    });

    /// <summary>
    /// Refused while records of the access group exist; its links to user groups and agent groups
    /// go with it.
    /// </summary>
    public async Task<AccessGroupDeleteResult> DeleteAsync(long id)
    {
        // HasRecordsAsync is generic over the entity type, so it is found by reflection and closed
        // over each restricted type at run time. Each invocation returns a Task<bool>, which is
        // awaited.
        var check = typeof(AccessGroupsService).GetMethod(nameof(HasRecordsAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;
        var refused = new AccessGroupDeleteResult();
        // Every type is checked rather than stopping at the first hit, so a refusal names every
        // type that still has records.
        foreach (var type in RestrictedEntityTypes)
        {
            if (await (Task<bool>)check.MakeGenericMethod(type).Invoke(this, [id])!)
            {
                refused.Dependencies.Add(type.Name);
            }
        }

        if (refused.HasAnyDependencies)
        {
            return refused;
        }

        // The affected users are read before the delete, because afterwards the links that
        // identify them are gone.
        var userIds = await UsersOfAccessGroupAsync(id);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // The links to user groups and agent groups are loaded with the group, so the delete
            // covers them in the same commit.
            var group = await db.FindAsync<AccessGroup>(g => g.Id == id, q => q.Include(g => g.AccessGroupToUserGroups).Include(g => g.AgentGroups))
                        ?? throw new ItemNotFoundException($"Access group {id} does not exist.");
            db.Delete(group);
            await db.CommitAsync();
        });
        // The caches are refreshed only after the commit, so they rebuild from the committed
        // state.
        await _userCacheService.UpdateAsync(userIds);
        return new AccessGroupDeleteResult();
    }

    private Task<bool> HasRecordsAsync<T>(long id) where T : class, IRestrictedEntity =>
        _databaseFactory.HasAnyAsync<T>(e => e.AccessGroupId == id);

    public async Task AddAccessGroupUserGroupAsync(long accessGroupId, long userGroupId, Guid roleId)
    {
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(new AccessGroupToUserGroup { AccessGroupId = accessGroupId, UserGroupId = userGroupId, RoleId = roleId });
            await db.CommitAsync();
        });
        // Only the users of the linked user group are refreshed, since the link changes their
        // permissions alone.
        await _userCacheService.UpdateAsync(await UsersOfUserGroupAsync(userGroupId));
    }

    public async Task EditUserGroupAsync(long accessGroupId, long userGroupId, Guid roleId)
    {
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // FindLinkAsync throws when the pair is not linked, so nothing is committed and the
            // cache update is not reached.
            var link = await FindLinkAsync(db, accessGroupId, userGroupId);
            link.RoleId = roleId;
            await db.CommitAsync();
        });
        await _userCacheService.UpdateAsync(await UsersOfUserGroupAsync(userGroupId));
    }

    public async Task DeleteUserGroupAsync(long accessGroupId, long userGroupId)
    {
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Delete(await FindLinkAsync(db, accessGroupId, userGroupId));
            await db.CommitAsync();
        });
        await _userCacheService.UpdateAsync(await UsersOfUserGroupAsync(userGroupId));
    }

    public Task EditAgentGroupsAsync(long accessGroupId, List<long> agentGroupIds) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var group = await db.FindAsync<AccessGroup>(g => g.Id == accessGroupId, q => q.Include(g => g.AgentGroups))
                    ?? throw new ItemNotFoundException($"Access group {accessGroupId} does not exist.");
        // The agent group set is replaced as a whole: it is cleared, then filled from the distinct
        // ids. A list [3, 3, 5] links groups 3 and 5, an empty list unlinks all, and an unknown id
        // throws before the commit.
        group.AgentGroups.Clear();
        foreach (var agentGroupId in agentGroupIds.Distinct())
        {
            group.AgentGroups.Add(await db.FindAsync<AgentGroup>(a => a.Id == agentGroupId)
                                  ?? throw new ItemNotFoundException($"Agent group {agentGroupId} does not exist."));
        }

        group.ModifiedOn = DateTime.UtcNow;
        await db.CommitAsync();
    });

    private static async Task<AccessGroupToUserGroup> FindLinkAsync(IMasterUnitOfWork db, long accessGroupId, long userGroupId) =>
        await db.FindAsync<AccessGroupToUserGroup>(l => l.AccessGroupId == accessGroupId && l.UserGroupId == userGroupId)
        ?? throw new ItemNotFoundException($"User group {userGroupId} is not linked to access group {accessGroupId}.");

    private Task<List<Guid>> UsersOfUserGroupAsync(long userGroupId) =>
        _databaseFactory.QueryAsync<UserGroupUser, List<Guid>>(q => q.Where(u => u.UserGroupId == userGroupId).Select(u => u.UserId).ToListAsync());

    /// <summary>
    /// Distinct is applied because a user in several user groups linked to the access group would
    /// otherwise appear once per membership.
    /// </summary>
    private Task<List<Guid>> UsersOfAccessGroupAsync(long accessGroupId) =>
        _databaseFactory.QueryAsync<UserGroupUser, List<Guid>>(q => q
            .Where(u => u.UserGroup.AccessGroupToUserGroups.Any(l => l.AccessGroupId == accessGroupId))
            .Select(u => u.UserId).Distinct().ToListAsync());
}
