/*
 * Stores one UserStatusHistory row for each enable or block of an account, and serves those rows
 * as pageable list items. Rows are projected to AdminHistoryListItem before search, filter and
 * sort, so those steps act on the item's properties, such as Name and Status. StreamAsync reuses
 * ListAsync rather than running its own query.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Records the status changes of user accounts and lists them (of one user when a user id is given),
/// newest first unless sorted otherwise.
/// </summary>
public class AdminHistoryListService : IAdminHistoryListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public AdminHistoryListService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    /// <summary>
    /// UserName falls back to the id when the account has no name, and the time is taken in UTC at
    /// insert.
    /// </summary>
    public Task AddHistory(MasterAppUser user, string comment, bool isEnabled) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        db.Insert(new UserStatusHistory
        {
            UserId = user.Id, UserName = user.UserName ?? user.Id, ActionTime = DateTime.UtcNow, IsEnabled = isEnabled, Comment = comment,
        });
        await db.CommitAsync();
    });

    public async Task DeleteHistory(string userId)
    {
        // The ids are read first. Each row is then loaded and deleted inside one transaction with
        // a single commit, so either all rows are removed or none.
        var ids = await _databaseFactory.QueryAsync<UserStatusHistory, List<long>>(q => q.Where(h => h.UserId == userId).Select(h => h.Id).ToListAsync());
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var id in ids)
            {
                db.Delete((await db.FindAsync<UserStatusHistory>(h => h.Id == id))!);
            }

            await db.CommitAsync();
        });
    }

    public Task<ListItemsResult<AdminHistoryListItem>> ListAsync(AdminHistoryListFilter? filters, ListSortingModel[] sorters, int skip, int take, string? userId)
        => _databaseFactory.QueryAsync<UserStatusHistory, ListItemsResult<AdminHistoryListItem>>(q => q
            .Where(h => userId == null || h.UserId == userId)
            .Select(h => new AdminHistoryListItem
            {
                Id = h.Id, Name = h.UserName, ActionTime = h.ActionTime, Comment = h.Comment,
                Status = h.IsEnabled ? nameof(UserStatus.Active) : nameof(UserStatus.Blocked),
            })
            .Search(filters?.SearchTerm, h => h.Name, h => h.Comment)
            .Filter(filters)
            .Sort(sorters, nameof(AdminHistoryListItem.ActionTime), true)
            .ToPageAsync(skip, take));

    public async IAsyncEnumerable<AdminHistoryListItem> StreamAsync(AdminHistoryListFilter? filters, ListSortingModel[] sorters, string? userId)
    {
        // This passes skip and take of 0 and yields the returned Items only after the whole query
        // result has loaded, so nothing is produced before the query completes.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0, userId)).Items)
        {
            yield return item;
        }
    }
}
