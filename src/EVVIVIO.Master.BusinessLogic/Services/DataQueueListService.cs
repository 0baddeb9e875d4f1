/*
 * Lists, reads, creates, edits and deletes data queues. Reads pass the current user to the factory
 * so that only visible queues come back. Edits and deletes first confirm visibility with such a
 * read, then load the tracked entity inside their transaction. The list combines a search term,
 * name values, access group ids, mapped sort columns and per-queue item counts computed in the
 * database.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The data queues the user sees: the list with the counts of new and processing items, and
/// creating, editing and deleting a queue (with its items and their attachments).
/// </summary>
public class DataQueueListService : IDataQueueListService
{
    /// <summary>
    /// Sortable columns mapped case-insensitively to entity paths; AccessGroup sorts by the group's
    /// name.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["Name"] = "Name",
        ["Description"] = "Description",
        ["AccessGroup"] = "AccessGroup.Name",
        ["CreatedOn"] = "CreatedOn",
        ["ModifiedOn"] = "ModifiedOn",
    };

    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public DataQueueListService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public Task<ListItemsResult<DataQueueListItem>> ListAsync(DataQueueListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take) =>
        _factory.QueryAsync<DataQueue, ListItemsResult<DataQueueListItem>>(q =>
        {
            var term = filter.Term();
            if (term != null)
            {
                // The term may match a substring of the name or of a description that is not null.
                q = q.Where(d => d.Name.ToLower().Contains(term) || (d.Description != null && d.Description.ToLower().Contains(term)));
            }

            // Names are lowered on both sides, giving an exact, case-insensitive match with any
            // given name rather than a substring match.
            var names = filter.Values("Name").Select(n => n.ToLowerInvariant()).ToList();
            if (names.Count > 0)
            {
                q = q.Where(d => names.Contains(d.Name.ToLower()));
            }

            // Ids from the AccessGroupId filter and from the fast filter are merged; once any id
            // is given, queues without a group never match.
            var groupIds = filter.Ids("AccessGroupId").Concat(filter.FastIds(FilterElements.AccessGroup)).ToList();
            if (groupIds.Count > 0)
            {
                q = q.Where(d => d.AccessGroupId != null && groupIds.Contains(d.AccessGroupId.Value));
            }

            // Name then Id is the order used when no sorter is given, and Id keeps ties in a fixed
            // order across pages.
            return q.Sort(sorters, Columns, "Name, Id")
                .Select(d => new DataQueueListItem
                {
                    Id = d.Id,
                    Name = d.Name,
                    Description = d.Description!,
                    State = new QueueStateInfo
                    {
                        NewElementsCount = d.Items.Count(i => i.Status == QueueItemStatus.New),
                        ProcessingElementsCount = d.Items.Count(i => i.Status == QueueItemStatus.Processing),
                    },
                    AccessGroup = d.AccessGroup == null ? null! : new IdNameItem(d.AccessGroup.Id, d.AccessGroup.Name),
                    CreatedOn = d.CreatedOn,
                    ModifiedOn = d.ModifiedOn,
                })
                .ToPageAsync(skip, take);
        }, user: _user);

    public async IAsyncEnumerable<DataQueueListItem> StreamAsync(DataQueueListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // Fetches everything with skip 0 and take 0 and yields it after the whole list is loaded.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// A null accessGroupId lists every visible queue; a given id lists only that group's queues,
    /// which leaves out queues without a group.
    /// </summary>
    public Task<List<IdTitlePair>> ListAllDataQueuesAsync(long? accessGroupId = null) =>
        _factory.QueryAsync<DataQueue, List<IdTitlePair>>(q => q
            .Where(d => accessGroupId == null || d.AccessGroupId == accessGroupId)
            .OrderBy(d => d.Name)
            .Select(d => new IdTitlePair { Id = d.Id, Title = d.Name })
            .ToListAsync(), user: _user);

    public Task<DataQueue?> GetByIdAsync(long id) => _factory.GetByIdAsync<DataQueue>(id, q => q.Include(d => d.AccessGroup), _user);

    public async Task<long> AddAsync(DataQueueModelCreate model)
    {
        // CreatedOn is set once here, and ModifiedOn stays unset until the first edit.
        var queue = new DataQueue { CreatedOn = DateTime.UtcNow };
        Copy(model, queue);
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(queue);
            await db.CommitAsync();
        });
        // The id is read from the inserted entity after the commit.
        return queue.Id;
    }

    public Task UpdateAsync(DataQueueModelEdit model) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // Throws ItemNotFoundException before any change when the user cannot see the queue.
            var queue = await FindVisibleAsync(db, model.Id);
            // Copy overwrites every setting, AccessGroupId included, so an edit can move the queue
            // to another group.
            Copy(model, queue);
            queue.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });

    /// <summary>
    /// Deletes the queue with its items; the stored files of their attachments go with them.
    /// </summary>
    public Task DeleteAsync(long id) =>
        _factory.RunInTransactionAsync(async db =>
        {
            var queue = await FindVisibleAsync(db, id);
            // File ids are read through the factory, outside this unit of work, and Distinct stops
            // a file shared by several attachments from being deleted twice.
            var fileIds = await _factory.QueryAsync<DataQueueItemAttachmentFile, List<Guid>>(q => q
                .Where(f => f.DataQueueItem.DataQueueId == id).Select(f => f.FileId).Distinct().ToListAsync());
            db.Delete(queue);
            foreach (var fileId in fileIds)
            {
                // Each stored file is deleted in the same unit of work as the queue, so both are
                // committed together.
                await StoredFiles.DeleteAsync(db, fileId);
            }

            await db.CommitAsync();
        });

    /// <exception cref="ItemNotFoundException">the queue does not exist or the user does not see it</exception>
    private async Task<DataQueue> FindVisibleAsync(IMasterUnitOfWork db, long id)
    {
        // Visibility is checked with a read filtered by the user, because the tracked load below
        // has no user filter.
        if (await _factory.GetByIdAsync<DataQueue>(id, user: _user) == null)
        {
            throw new ItemNotFoundException($"Data queue {id} not found");
        }

        // The queue was just found, so a non-null result is expected.
        return (await db.FindAsync<DataQueue>(d => d.Id == id))!;
    }

    /// <summary>
    /// The edit model is passed here as well, so both models share these settings; the id and
    /// timestamps are left to the callers.
    /// </summary>
    private static void Copy(DataQueueModelCreate model, DataQueue queue)
    {
        queue.Name = model.Name;
        queue.Description = model.Description;
        queue.MaxProcessingTime = model.MaxProcessingTime;
        queue.MaxExecutionTime = model.MaxExecutionTime;
        queue.UseRetries = model.UseRetries;
        queue.MaxRetries = model.MaxRetries;
        queue.RetryDelay = model.RetryDelay;
        queue.PutRetriedElementsAtTheEnd = model.PutRetriedElementsAtTheEnd;
        queue.UseUniqueStrategy = model.UseUniqueStrategy;
        queue.UniqueStatuses = model.UniqueStatuses;
        queue.FailedQueueItemErrorType = model.FailedQueueItemErrorType;
        queue.SlaTotal = model.SlaTotal;
        queue.AccessGroupId = model.AccessGroupId;
    }
}
