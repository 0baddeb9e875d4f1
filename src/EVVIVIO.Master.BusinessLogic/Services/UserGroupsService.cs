/*
 * Lists, reads, creates, changes and deletes user groups. Each write commits in a transaction and
 * then rebuilds the user cache of the group's members, read inside the transaction, so permission
 * changes reach members without signing in again. Lists project groups to rows first and then
 * search, filter, sort and page on those rows.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// User groups with their administrators. Changes that touch what members may do (private items,
/// deletion) rebuild the permission caches of the members.
/// </summary>
public class UserGroupsService : IUserGroupsService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUserCacheService _userCacheService;

    public UserGroupsService(IMasterDatabaseFactory databaseFactory, IMasterUserCacheService userCacheService)
    {
        _databaseFactory = databaseFactory;
        _userCacheService = userCacheService;
    }

    public Task<ListItemsResult<UserGroupListItem>> ListAsync(UserGroupsListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset, int skip, int take) =>
        _databaseFactory.QueryAsync<UserGroup, ListItemsResult<UserGroupListItem>>(q => Rows(q)
            .SearchAll(filters).Filter(filters)
            .Sort(sorters, nameof(UserGroupListItem.Id))
            .ToPageAsync(skip, take));

    public Task<UserGroupListItem?> GetListItemByIdAsync(long id) =>
        _databaseFactory.QuerySingleAsync<UserGroup, UserGroupListItem?>(q => Rows(q.Where(g => g.Id == id)).FirstOrDefaultAsync());

    public Task<UserGroup?> GetByIdAsync(long id) =>
        _databaseFactory.GetByIdAsync<UserGroup>(id, q => q.Include(g => g.UserGroupUsers).Include(g => g.UserGroupAdmins));

    public Task<Dictionary<long, string>> GetAllAsync(bool activeDirectoryOnly) =>
        _databaseFactory.QueryAsync<UserGroup, Dictionary<long, string>>(q => q
            .Where(g => !activeDirectoryOnly || g.IsActiveDirectoryGroup)
            .OrderBy(g => g.Name)
            .ToDictionaryAsync(g => g.Id, g => g.Name));

    public async Task<UserGroup> CreateAsync(UserGroup userGroup)
    {
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(userGroup);
            await db.CommitAsync();
        });
        // Runs after the commit and uses the members inserted with the group; a group created
        // without members updates no cache entries.
        await _userCacheService.UpdateAsync(userGroup.UserGroupUsers.Select(u => u.UserId));
        return userGroup;
    }

    /// <summary>
    /// Stores the group's fields and replaces its administrators; its members stay.
    /// </summary>
    public async Task UpdateAsync(UserGroup userGroup)
    {
        // Filled inside the transaction and used after it, once the changes are committed.
        var members = new List<Guid>();
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var stored = await db.FindAsync<UserGroup>(g => g.Id == userGroup.Id, q => q.Include(g => g.UserGroupAdmins).Include(g => g.UserGroupUsers))
                         ?? throw new ItemNotFoundException($"User group {userGroup.Id} does not exist.");
            stored.Name = userGroup.Name;
            stored.DisplayName = userGroup.DisplayName;
            stored.Description = userGroup.Description;
            stored.IsActiveDirectoryGroup = userGroup.IsActiveDirectoryGroup;
            stored.UsePrivateItems = userGroup.UsePrivateItems;
            // Duplicate admin ids in the model collapse to one.
            var adminIds = userGroup.UserGroupAdmins.Select(a => a.UserId).Distinct().ToList();
            // ToList takes a copy so admins can be removed from the collection while going through
            // it. With stored admins A and B and given B, C, C, A is removed here and C is added
            // below.
            foreach (var admin in stored.UserGroupAdmins.Where(a => !adminIds.Contains(a.UserId)).ToList())
            {
                stored.UserGroupAdmins.Remove(admin);
            }

            foreach (var adminId in adminIds.Where(id => stored.UserGroupAdmins.All(a => a.UserId != id)))
            {
                stored.UserGroupAdmins.Add(new UserGroupAdmin { UserGroupId = stored.Id, UserId = adminId });
            }

            // Members do not change, but their caches are rebuilt because UsePrivateItems may have
            // changed.
            members.AddRange(stored.UserGroupUsers.Select(u => u.UserId));
            await db.CommitAsync();
        });
        await _userCacheService.UpdateAsync(members);
    }

    public async Task DeleteAsync(long id)
    {
        var members = new List<Guid>();
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // Admins, members and access group links are loaded with the group before it is
            // deleted; the member ids are read before the delete.
            var stored = await db.FindAsync<UserGroup>(g => g.Id == id, q => q
                             .Include(g => g.UserGroupAdmins).Include(g => g.UserGroupUsers).Include(g => g.AccessGroupToUserGroups))
                         ?? throw new ItemNotFoundException($"User group {id} does not exist.");
            members.AddRange(stored.UserGroupUsers.Select(u => u.UserId));
            db.Delete(stored);
            await db.CommitAsync();
        });
        // Rebuilds the caches of the former members after the group is gone.
        await _userCacheService.UpdateAsync(members);
    }

    /// <summary>
    /// The single projection used by both the list and the single-row read.
    /// </summary>
    private static IQueryable<UserGroupListItem> Rows(IQueryable<UserGroup> groups) =>
        groups.Select(g => new UserGroupListItem { Id = g.Id, Name = g.Name, IsActiveDirectoryGroup = g.IsActiveDirectoryGroup });
}
