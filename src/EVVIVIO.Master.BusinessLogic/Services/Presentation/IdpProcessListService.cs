/*
 * Lists document recognition processes, each with per-state counts of its queued files. The user's
 * visible group ids are read first and used in the query. Every process is then projected into a
 * row that holds the counts, so search, filter and sort run in the database on those counts. Only
 * after that is the row turned into the list item and paged. Streaming reuses the paged list in a
 * single call.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.IDP.Core.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Document recognition processes whose template the user's access groups allow, with the counts
/// of their queued files by state (new: created; in work: pending or in process; completed; error:
/// completed with error).
/// </summary>
public class IdpProcessListService : IIdpProcessListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public IdpProcessListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<IdpProcessListItem>> ListAsync(IdpProcessListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        // A null result means no group limit. Processes whose template has no access group are
        // shown to every user.
        var groups = await _user.VisibleGroupIdsAsync();
        return await _database.QueryAsync<IdpProcess, ListItemsResult<IdpProcessListItem>>(q => q
            .Where(p => groups == null || p.Template.AccessGroupId == null || groups.Contains(p.Template.AccessGroupId))
            .Select(p => new IdpProcessRow
            {
                Id = p.Id,
                Name = p.Name,
                Status = p.Status,
                TotalFilesCount = p.QueueItems.Count,
                NewFilesCount = p.QueueItems.Count(i => i.Status == IdpQueueItemStatus.Created),
                FilesInWorkCount = p.QueueItems.Count(i => i.Status == IdpQueueItemStatus.Pending || i.Status == IdpQueueItemStatus.InProcess),
                FilesCompletedCount = p.QueueItems.Count(i => i.Status == IdpQueueItemStatus.Complete),
                FilesErrorCount = p.QueueItems.Count(i => i.Status == IdpQueueItemStatus.CompleteWithError),
                CreatedOn = p.CreatedOn,
                ModifiedOn = p.ModifiedOn,
            })
            .Search(filter?.SearchTerm, r => r.Name)
            .Filter(filter)
            .Sort(sorters, "Name")
            .Select(r => new IdpProcessListItem
            {
                Id = r.Id,
                Name = r.Name,
                Status = r.Status.ToString(),
                TotalFilesCount = r.TotalFilesCount,
                NewFilesCount = r.NewFilesCount,
                FilesInWorkCount = r.FilesInWorkCount,
                FilesCompletedCount = r.FilesCompletedCount,
                FilesErrorCount = r.FilesErrorCount,
                CreatedOn = r.CreatedOn,
                ModifiedOn = r.ModifiedOn,
            })
            .ToPageAsync(skip, take));
    }

    public async IAsyncEnumerable<IdpProcessListItem> StreamAsync(IdpProcessListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // One ListAsync call with skip and take 0 is materialized, then yielded from memory.
        // Nothing is read from the database while the caller iterates.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// A process with its counts, so that the filters and sorting work on the counts.
    /// </summary>
    private sealed class IdpProcessRow
    {
        public long Id { get; init; }
        public string Name { get; init; } = null!;
        public IdpProcessStatus Status { get; init; }
        public int TotalFilesCount { get; init; }
        public int NewFilesCount { get; init; }
        public int FilesInWorkCount { get; init; }
        public int FilesCompletedCount { get; init; }
        public int FilesErrorCount { get; init; }
        public DateTime CreatedOn { get; init; }
        public DateTime? ModifiedOn { get; init; }
    }
}
