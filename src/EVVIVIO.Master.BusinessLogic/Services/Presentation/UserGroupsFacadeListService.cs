/*
 * Lists user groups for a table and rewrites a group's membership. ListAsync gets every group
 * already turned into rows from RowsAsync, then searches, filters, sorts (by Name when no sorter
 * applies) and pages them in memory. StreamAsync reuses ListAsync with the whole range.
 * UpdateUserGroupParticipants replaces the member set inside one transaction. Only after that
 * transaction completes does it refresh the user cache for every user who was added, kept or
 * removed.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// User groups with the names of their members and administrators. Rows are built in memory, so
/// the filters apply to the member names too.
/// </summary>
public class UserGroupsFacadeListService : IUserGroupsFacadeListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUserCacheService _userCacheService;

    public UserGroupsFacadeListService(IMasterDatabaseFactory databaseFactory, IMasterUserCacheService userCacheService)
    {
        _databaseFactory = databaseFactory;
        _userCacheService = userCacheService;
    }

    public async Task<ListItemsResult<UserGroupFacadesListItem>> ListAsync(UserGroupsFacadeListFilter? filters, ListSortingModel[] sorters,
        int timeZoneOffset, int skip, int take, CancellationToken cancellationToken = default)
    {
        // Every call reads all groups and all user names; paging only happens afterwards, over the
        // finished list.
        var rows = await RowsAsync(cancellationToken);
        // AsQueryable over a List makes the search, filter, sort and paging extensions run as LINQ
        // to Objects, so they can see the computed Users and Admins name lists.
        return await rows.AsQueryable()
            .SearchAll(filters).Filter(filters)
            .Sort(sorters, nameof(UserGroupFacadesListItem.Name))
            .ToPageAsync(skip, take);
    }

    public async IAsyncEnumerable<UserGroupFacadesListItem> StreamAsync(UserGroupsFacadeListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset)
    {
        // A skip of 0 and a take of int.MaxValue ask for every matching row in a single page.
        var rows = await ListAsync(filters, sorters, timeZoneOffset, 0, int.MaxValue);
        foreach (var row in rows.Items)
        {
            yield return row;
        }
    }

    public Task<UserGroup?> GetByIdAsync(long id, CancellationToken cancellationToken = default) =>
        _databaseFactory.GetByIdAsync<UserGroup>(id, q => q.Include(g => g.UserGroupUsers).Include(g => g.UserGroupAdmins),
            cancellationToken: cancellationToken);

    public async Task UpdateUserGroupParticipants(long userGroupId, List<Guid> userIds, CancellationToken cancellationToken = default)
    {
        // The set starts with the requested ids and is joined with the current members below, so
        // it becomes old ∪ new: old {A,B} and new {B,C} give {A,B,C}.
        var changed = new HashSet<Guid>(userIds);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // A missing group throws inside the transaction, so nothing is written and the cache
            // is not touched.
            var group = await db.FindAsync<UserGroup>(g => g.Id == userGroupId, q => q.Include(g => g.UserGroupUsers), cancellationToken)
                        ?? throw new ItemNotFoundException($"User group {userGroupId} does not exist.");
            changed.UnionWith(group.UserGroupUsers.Select(u => u.UserId));
            // ToList takes a snapshot of the members to drop, so the collection is not changed
            // while it is being enumerated.
            foreach (var member in group.UserGroupUsers.Where(u => !userIds.Contains(u.UserId)).ToList())
            {
                group.UserGroupUsers.Remove(member);
            }

            // Distinct and the All check stop repeated ids and existing members from adding a
            // second row: old {A,B} and new {B,C,C} add only one row, for C.
            foreach (var userId in userIds.Distinct().Where(id => group.UserGroupUsers.All(u => u.UserId != id)).ToList())
            {
                group.UserGroupUsers.Add(new UserGroupUser { UserGroupId = userGroupId, UserId = userId });
            }

            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        // This runs after the transaction, so a failed change never reaches the cache. It is not
        // given the cancellation token.
        await _userCacheService.UpdateAsync(changed);
    }

    private async Task<List<UserGroupFacadesListItem>> RowsAsync(CancellationToken cancellationToken)
    {
        // Loads every group together with its member and admin link rows.
        var groups = await _databaseFactory.QueryAsync<UserGroup>(q => q.ToListAsync(cancellationToken),
            q => q.Include(g => g.UserGroupUsers).Include(g => g.UserGroupAdmins), cancellationToken: cancellationToken);
        // Builds a map from user id to user name, using the id itself when the name is null.
        var names = await _databaseFactory.QueryAsync<MasterAppUser, Dictionary<string, string>>(q =>
            q.ToDictionaryAsync(u => u.Id, u => u.UserName ?? u.Id, cancellationToken), cancellationToken: cancellationToken);
        // Each Guid is turned into a string to look it up, and ids with no user are dropped by
        // OfType. Ids for "zoe" and "adam" plus an unknown id give ["adam","zoe"].
        List<string> Names(IEnumerable<Guid> ids) => ids.Select(id => names.GetValueOrDefault(id.ToString())).OfType<string>().Order().ToList();
        return groups.Select(g => new UserGroupFacadesListItem
        {
            Id = g.Id,
            Name = g.Name,
            Description = g.Description!,
            IsActiveDirectoryGroup = g.IsActiveDirectoryGroup,
            Users = Names(g.UserGroupUsers.Select(u => u.UserId)),
            Admins = Names(g.UserGroupAdmins.Select(a => a.UserId)),
        }).ToList();
    }
}
