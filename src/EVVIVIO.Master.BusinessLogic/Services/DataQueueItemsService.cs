/*
 * Serves the item list of one data queue, plus cancelling and cloning its items. The list keeps
 * the items of the filtered queue that the user's access groups allow, then searches, filters and
 * sorts with list field names mapped to entity names, and returns one page. Cancel and clone each
 * load the item in a transaction and check its status against a fixed set. A clone is also checked
 * against the queue's unique references before it is inserted. The Prepare methods run the same
 * checks outside a transaction, and the real operations check again.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;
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
/// Items of a data queue: the list (restricted to the queues of the current user's access groups),
/// cancelling and cloning. An item can be cancelled before it is processed and cloned once it is
/// finished; a clone is a new item of the same queue. The Prepare methods check that the operation
/// is allowed without doing it.
/// </summary>
public class DataQueueItemsService : IDataQueueItemsService
{
    /// <summary>
    /// Statuses in which processing has not started; Processing and every finished status are
    /// refused.
    /// </summary>
    private static readonly QueueItemStatus[] CancelableStatuses = [QueueItemStatus.New, QueueItemStatus.Ready, QueueItemStatus.Draft, QueueItemStatus.Postponed];

    /// <summary>
    /// Finished statuses only, whatever the outcome, including Canceled and Retried.
    /// </summary>
    private static readonly QueueItemStatus[] CloneableStatuses = [QueueItemStatus.Processed, QueueItemStatus.Failed, QueueItemStatus.Canceled, QueueItemStatus.TimedOut, QueueItemStatus.Retried];

    /// <summary>
    /// A case-insensitive map from list field names to entity property names, used by both Filter
    /// and Sort; for example, a sort on "deadlinetime" orders by DeadlineDate.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CurrentRetryAmount"] = "CurrentRetryNumber",
        ["DeadlineTime"] = "DeadlineDate",
        ["PostponeTime"] = "PostponeDate",
        ["ErrorMessage"] = "ErrorComment",
    };

    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public DataQueueItemsService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public async Task<ListItemsResult<DataQueueDetailsListItem>> ListAsync(DataQueueDetailsListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        // A null group set means the user sees every queue. Otherwise the items of queues without
        // a group are visible, along with those of the listed groups.
        var groups = await _user.VisibleGroupIdsAsync();
        // With no filter, or no queue id in it, the query looks for queue id 0.
        var queueId = filter?.DataQueueId ?? 0;
        return await _factory.QueryAsync<DataQueueItem, ListItemsResult<DataQueueDetailsListItem>>(q => q
            .Where(i => i.DataQueueId == queueId)
            .Where(i => groups == null || i.Queue.AccessGroupId == null || groups.Contains(i.Queue.AccessGroupId))
            .Search(filter?.SearchTerm, i => i.Reference, i => i.Comment, i => i.Data, i => i.ErrorComment)
            .Filter(filter, Fields)
            .Sort(sorters, "CreationTime", true, Fields)
            .Select(i => new DataQueueDetailsListItem
            {
                Id = i.Id,
                Status = i.Status,
                Priority = (QueueItemPriority)i.Priority,
                Reference = i.Reference,
                Comment = i.Comment,
                CurrentRetryAmount = i.CurrentRetryNumber,
                CreationTime = i.CreationTime,
                UpdateTime = i.UpdateTime ?? i.CreationTime,
                DeadlineTime = i.DeadlineDate,
                PostponeTime = i.PostponeDate,
                ProcessEndTime = i.ProcessEndTime,
                ErrorType = i.ErrorType,
                ErrorMessage = i.ErrorComment,
                InputData = i.InputData,
                Data = i.Data,
            })
            .ToPageAsync(skip, take));
    }

    public async IAsyncEnumerable<DataQueueDetailsListItem> StreamAsync(DataQueueDetailsListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // The list is fetched with skip 0 and take 0 and fully loaded before the first item is
        // yielded, so the stream gets ListAsync's filtering and order.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public Task<DataQueueItem?> GetQueueItemAsync(long id) => _factory.GetByIdAsync<DataQueueItem>(id, q => q.Include(i => i.Queue));

    public Task<DataQueueItem?> GetItemWithAttachmentAsync(long id) =>
        _factory.GetByIdAsync<DataQueueItem>(id, q => q.Include(i => i.Queue).Include(i => i.AttachmentFiles));

    /// <exception cref="QueueItemStatusException">the item is processed or being processed</exception>
    public Task CancelQueueItem(long id, string? comment) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // Throwing inside the lambda leaves the transaction without a commit.
            var item = await db.FindAsync<DataQueueItem>(i => i.Id == id) ?? throw new ItemNotFoundException($"Queue item {id} not found");
            EnsureCancelable(item);
            item.Status = QueueItemStatus.Canceled;
            // A null or empty comment keeps the item's existing comment.
            item.Comment = string.IsNullOrEmpty(comment) ? item.Comment : comment;
            // A cancelled item counts as ended, so ProcessEndTime and UpdateTime get the same
            // moment.
            item.ProcessEndTime = item.UpdateTime = DateTime.UtcNow;
            await db.CommitAsync();
        });

    /// <summary>
    /// Only checks the status and changes nothing; CancelQueueItem checks again in its transaction,
    /// since the status may change in between.
    /// </summary>
    public async Task PrepareCancelQueueItemAsync(long id) =>
        EnsureCancelable(await GetQueueItemAsync(id) ?? throw new ItemNotFoundException($"Queue item {id} not found"));

    public async Task PrepareCloneQueueItemAsync(long id)
    {
        var item = await GetQueueItemAsync(id) ?? throw new ItemNotFoundException($"Queue item {id} not found");
        EnsureCloneable(item);
        // The original's reference is checked here, while CloneAsync checks the clone's final
        // reference, which the model overloads may change.
        await EnsureUniqueReferenceAsync(item.Queue, item.Reference);
    }

    /// <summary>
    /// Clones with no changes: the status follows the postpone date and the other fields are
    /// copied.
    /// </summary>
    public Task CloneQueueItemAsync(long id) => CloneAsync(id, (original, clone) => { });

    public Task CloneQueueItemAsync(DataQueueItemModelClone model) =>
        CloneAsync(model.Id, (original, clone) =>
        {
            // Every model value replaces the copied one, nulls included, so a null Comment or
            // Reference clears it.
            clone.Data = model.Data;
            clone.Status = model.Status;
            clone.Priority = model.Priority;
            clone.PostponeDate = model.PostponeDate;
            clone.DeadlineDate = model.DeadlineDate;
            clone.Comment = model.Comment;
            clone.Reference = model.Reference;
            clone.SlaTotal = model.SlaTotal;
        });

    public Task<long> CloneQueueItemAsync(DataQueueItemModelCloneV2 model) =>
        CloneAsync(model.OriginalDataQueueItemId, (original, clone) =>
        {
            // Only non-null model values replace the copied ones; this overload returns the new
            // item's id.
            clone.Data = model.Data ?? clone.Data;
            clone.Status = model.Status ?? clone.Status;
            clone.Priority = model.Priority ?? clone.Priority;
            clone.PostponeDate = model.PostponeDate ?? clone.PostponeDate;
            clone.DeadlineDate = model.DeadlineDate ?? clone.DeadlineDate;
            clone.Comment = model.Comment ?? clone.Comment;
            clone.Reference = model.Reference ?? clone.Reference;
            clone.SlaTotal = model.SlaTotal ?? clone.SlaTotal;
        });

    /// <summary>
    /// Adds a copy of the finished item as a new item of its queue (without its processing results),
    /// changed by <paramref name="change"/>, and returns its id.
    /// </summary>
    private async Task<long> CloneAsync(long id, Action<DataQueueItem, DataQueueItem> change)
    {
        // Assigned inside the transaction lambda so that its generated id can be read after the
        // commit.
        DataQueueItem clone = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            var original = await db.FindAsync<DataQueueItem>(i => i.Id == id, q => q.Include(i => i.Queue))
                           ?? throw new ItemNotFoundException($"Queue item {id} not found");
            EnsureCloneable(original);
            clone = new DataQueueItem
            {
                DataQueueId = original.DataQueueId,
                Status = original.PostponeDate > DateTime.UtcNow ? QueueItemStatus.Postponed : QueueItemStatus.New,
                CreationTime = DateTime.UtcNow,
                Data = original.Data,
                InputData = original.InputData,
                Priority = original.Priority,
                PostponeDate = original.PostponeDate,
                DeadlineDate = original.DeadlineDate,
                Comment = original.Comment,
                Reference = original.Reference,
                SlaTotal = original.SlaTotal,
            };
            // The change runs after the defaults so that model values win, and before the
            // uniqueness check so that the final reference is the one checked.
            change(original, clone);
            // The queue loaded by the Include above supplies the uniqueness settings.
            await EnsureUniqueReferenceAsync(original.Queue, clone.Reference);
            db.Insert(clone);
            await db.CommitAsync();
        });
        return clone.Id;
    }

    private static void EnsureCancelable(DataQueueItem item)
    {
        if (!CancelableStatuses.Contains(item.Status))
        {
            throw new QueueItemStatusException($"Queue item {item.Id} cannot be cancelled in status {item.Status}");
        }
    }

    private static void EnsureCloneable(DataQueueItem item)
    {
        if (!CloneableStatuses.Contains(item.Status))
        {
            throw new DataQueueItemStatusIsNotCloneableException($"Queue item {item.Id} cannot be cloned in status {item.Status}");
        }
    }

    /// <exception cref="DataQueueItemReferenceIsNotUniqueException">the queue keeps references unique and an item in one of its unique statuses has the reference</exception>
    private async Task EnsureUniqueReferenceAsync(DataQueue queue, string? reference)
    {
        // Queues without the unique strategy, and items without a reference, are never checked.
        if (!queue.UseUniqueStrategy || string.IsNullOrEmpty(reference))
        {
            return;
        }

        // UniqueStatuses holds status numbers separated by commas. Example: "1, 3" gives the
        // statuses with values 1 and 3, while null or an empty string gives none, so no existing
        // item blocks the reference; int.Parse throws FormatException on a non-numeric entry.
        var statuses = (queue.UniqueStatuses ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => (QueueItemStatus)int.Parse(s)).ToList();
        if (await _factory.HasAnyAsync<DataQueueItem>(i => i.DataQueueId == queue.Id && i.Reference == reference && statuses.Contains(i.Status)))
        {
            throw new DataQueueItemReferenceIsNotUniqueException($"Reference {reference} is not unique in queue {queue.Name}");
        }
    }
}
