/*
 * Stores and hands out work items of named data queues, committing every write inside
 * RunInTransactionAsync. An item is pushed as Draft, Postponed or New, and GetElementFromQueue
 * takes it by moving it to Processing. ConfirmQueueItemProcessFinish then closes it, either
 * finishing it or marking it Retried and inserting a fresh copy built by Retry; RetryTimedOutItem
 * does the same for TimedOut items. Single-item edits share ChangeItemAsync, which loads, changes,
 * stamps UpdateTime and commits. Reads return entities or QueueItemApiData built by ToApiData,
 * which needs the item's Queue loaded.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Data queues and their items for robots and API callers: items are pushed (new, postponed or as
/// drafts), taken one at a time by priority and age, and confirmed; a failed item of a queue with
/// retries left is put back as a retried copy. Queues are those the user sees.
/// </summary>
public class DataQueuesService : IDataQueuesService
{
    private readonly IMasterDatabaseFactory _factory;
    /// <summary>
    /// Passed to the reads that take a user (queue lookups, item by id, filtered lists, status);
    /// the finds inside transactions, ChangeItemAsync and the uniqueness check run without it.
    /// </summary>
    private readonly IMasterUser _user;

    public DataQueuesService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public Task<DataQueue?> GetQueueByIdAsync(long id) => _factory.GetByIdAsync<DataQueue>(id, user: _user);

    /// <exception cref="ItemNotFoundException">there is no queue of that name</exception>
    public async Task<DataQueue?> GetQueueByNameAsync(string queueName) =>
        await GetQueueByNameOrDefaultAsync(queueName) ?? throw new ItemNotFoundException($"Data queue {queueName} not found");

    public Task<DataQueue?> GetQueueByNameOrDefaultAsync(string queueName) =>
        _factory.QuerySingleAsync<DataQueue>(q => q.FirstOrDefaultAsync(d => d.Name == queueName), user: _user);

    public Task<DataQueueItem?> GetQueueItemAsync(long id) => _factory.GetByIdAsync<DataQueueItem>(id, q => q.Include(i => i.Queue), _user);

    /// <summary>
    /// Copies the caller's editable fields onto the stored item; DataQueueId, Table, CreationTime,
    /// process times and retry fields keep their stored values, and UpdateTime is stamped by
    /// ChangeItemAsync.
    /// </summary>
    public Task UpdateQueueItem(DataQueueItem queueItem) =>
        ChangeItemAsync(queueItem.Id, item =>
        {
            item.Data = queueItem.Data;
            item.Status = queueItem.Status;
            item.Priority = queueItem.Priority;
            item.PostponeDate = queueItem.PostponeDate;
            item.DeadlineDate = queueItem.DeadlineDate;
            item.Comment = queueItem.Comment;
            item.Reference = queueItem.Reference;
            item.InputData = queueItem.InputData;
            item.OutputData = queueItem.OutputData;
            item.ErrorType = queueItem.ErrorType;
            item.ErrorComment = queueItem.ErrorComment;
            item.ErrorDetails = queueItem.ErrorDetails;
            item.SlaTotal = queueItem.SlaTotal;
        });

    /// <exception cref="ItemNotFoundException">there is no such queue and none is to be created</exception>
    /// <exception cref="DataQueueItemReferenceIsNotUniqueException">the reference must be unique and is not</exception>
    /// <exception cref="ArgumentException">the priority is not a QueueItemPriority</exception>
    public async Task<KeyValuePair<long, string>> PushElementToQueue(string queueName, DataQueueItemModelNew model)
    {
        // Priority is checked before any database access, so a bad value fails without a queue
        // lookup and without creating a queue.
        EnsurePriority(model.Priority);
        var queue = await GetQueueByNameOrDefaultAsync(queueName);
        // With no queue of that name the item is accepted only when CreateNewQueue is true; null
        // and false both reject it.
        if (queue == null && model.CreateNewQueue != true)
        {
            throw new ItemNotFoundException($"Data queue {queueName} not found");
        }

        var now = DateTime.UtcNow;
        // IsDraft wins; otherwise a PostponeDate later than now gives Postponed, and a null or
        // past PostponeDate compares false and gives New. SlaTotal falls back to the queue's
        // value, which is null when the queue is being created here.
        var item = new DataQueueItem
        {
            Status = model.IsDraft ? QueueItemStatus.Draft : model.PostponeDate > now ? QueueItemStatus.Postponed : QueueItemStatus.New,
            CreationTime = now,
            Data = model.Data,
            InputData = model.InputData,
            Table = model.Table,
            Priority = model.Priority,
            PostponeDate = model.PostponeDate,
            DeadlineDate = model.DeadlineDate,
            Comment = model.Comment,
            Reference = model.Reference,
            SlaTotal = model.SlaTotal ?? queue?.SlaTotal,
        };
        if (queue != null)
        {
            // Reference uniqueness is checked only against an existing queue, since a queue
            // created by this push has no items to clash with; the check runs before the
            // transaction below.
            await EnsureUniqueReferenceAsync(queue, model.Reference, model.IsReferenceUnique == true);
            item.DataQueueId = queue.Id;
        }
        else
        {
            // The new queue has no Id yet, so it is attached through the item's Queue navigation
            // instead of DataQueueId.
            item.Queue = new DataQueue { Name = queueName, CreatedOn = now };
        }

        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(item);
            await db.CommitAsync();
        });
        // item.Id is read after CommitAsync so it holds the stored id; a null Data is returned as
        // an empty string.
        return new KeyValuePair<long, string>(item.Id, item.Data ?? string.Empty);
    }

    /// <summary>
    /// Sets IsDraft, so the item is stored as Draft whatever its postpone date until
    /// ChangeElementStatusFromDraftToNewAsync releases it.
    /// </summary>
    public Task<KeyValuePair<long, string>> PushDraftElementToQueue(PushDraftQueueItemModel model) =>
        PushElementToQueue(model.QueueName, new DataQueueItemModelNew(model.Data, model.Priority, model.PostponeDate, model.DeadlineDate, model.Comment,
            model.Reference, model.IsReferenceUnique, model.InputData, model.Table, false, model.SlaTotal) { IsDraft = true });

    /// <summary>
    /// Marks the next item due (new, or postponed until now, and not past its deadline) that matches the parameters as being
    /// processed: highest priority first, then the oldest.
    /// </summary>
    public async Task<KeyValuePair<long, string>?> GetElementFromQueue(string queueName, DataQueueItemParameters parameters)
    {
        // Throws ItemNotFoundException for an unknown name, so queue is non-null inside the
        // transaction.
        var queue = await GetQueueByNameAsync(queueName);
        DataQueueItem? taken = null;
        await _factory.RunInTransactionAsync(async db =>
        {
            var now = DateTime.UtcNow;
            // The find and the status change run in one transaction, and the taken item leaves the
            // New and Postponed statuses this filter accepts, so a later call does not pick it
            // again.
            taken = await db.FindAsync<DataQueueItem>(i => i.DataQueueId == queue!.Id, q =>
            {
                // Due means New, or Postponed with PostponeDate at or before now; an item whose
                // DeadlineDate is at or before now is skipped whatever its status, and a Postponed
                // item with a null PostponeDate never matches.
                q = q.Where(i => (i.Status == QueueItemStatus.New || (i.Status == QueueItemStatus.Postponed && i.PostponeDate <= now))
                                 && (i.DeadlineDate == null || i.DeadlineDate > now));
                if (!string.IsNullOrEmpty(parameters.Reference))
                {
                    // Prefix matching excludes items with a null Reference explicitly; otherwise
                    // the reference must be equal.
                    q = parameters.UseReferenceStartsWith
                        ? q.Where(i => i.Reference != null && i.Reference.StartsWith(parameters.Reference))
                        : q.Where(i => i.Reference == parameters.Reference);
                }

                if (parameters.Priority != null)
                {
                    q = q.Where(i => i.Priority == parameters.Priority);
                }

                if (!string.IsNullOrEmpty(parameters.Comment))
                {
                    q = q.Where(i => i.Comment == parameters.Comment);
                }

                // Example: a priority 2 item created at 10:05 is taken before a priority 0 item
                // created at 09:00; between items of equal priority and creation time the lower Id
                // wins, so the order is total.
                return q.OrderByDescending(i => i.Priority).ThenBy(i => i.CreationTime).ThenBy(i => i.Id);
            });
            if (taken == null)
            {
                return;
            }

            taken.Status = QueueItemStatus.Processing;
            // ConfirmQueueItemProcessFinish later uses this ProcessStartTime to compute
            // DurationProcess.
            taken.ProcessStartTime = taken.UpdateTime = now;
            await db.CommitAsync();
        });
        // Null means nothing was due; an empty queue is not an error.
        return taken == null ? null : new KeyValuePair<long, string>(taken.Id, taken.Data ?? string.Empty);
    }

    public async Task<QueueItemApiData?> GetQueueItemApiDataAsync(long queueItemId)
    {
        var item = await GetQueueItemAsync(queueItemId);
        // GetQueueItemAsync includes Queue, which ToApiData needs for MaxQueueRetries.
        return item == null ? null : ToApiData(item);
    }

    /// <summary>
    /// Items of the queue in the listed statuses (names or numbers, comma separated; all when
    /// empty), oldest first.
    /// </summary>
    public async Task<List<QueueItemApiData>> GetQueueItemsByFilters(QueueItemsModelFilters filters)
    {
        // Each entry is parsed case-insensitively as a name or a number and unparsable entries are
        // dropped: "new, Failed, xyz" gives New and Failed. If every entry is dropped the list is
        // empty, no status filter applies and all statuses are returned.
        var statuses = (filters.Statuses ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => Enum.TryParse<QueueItemStatus>(s, true, out var status) ? status : (QueueItemStatus?)null)
            .OfType<QueueItemStatus>().ToList();
        var items = await _factory.QueryAsync<DataQueueItem>(q =>
        {
            q = q.Where(i => i.DataQueueId == filters.DataQueueId);
            if (statuses.Count > 0)
            {
                q = q.Where(i => statuses.Contains(i.Status));
            }

            if (filters.CreationStartDate != null)
            {
                // Both creation bounds are inclusive.
                q = q.Where(i => i.CreationTime >= filters.CreationStartDate);
            }

            if (filters.CreationEndDate != null)
            {
                q = q.Where(i => i.CreationTime <= filters.CreationEndDate);
            }

            if (filters.Priority != null)
            {
                q = q.Where(i => i.Priority == filters.Priority);
            }

            if (!string.IsNullOrEmpty(filters.Reference))
            {
                // UseReferenceStartsWith is nullable here; only true selects prefix matching.
                q = filters.UseReferenceStartsWith == true
                    ? q.Where(i => i.Reference != null && i.Reference.StartsWith(filters.Reference))
                    : q.Where(i => i.Reference == filters.Reference);
            }

            if (!string.IsNullOrEmpty(filters.Comment))
            {
                q = q.Where(i => i.Comment == filters.Comment);
            }

            if (filters.ErrorType != null)
            {
                q = q.Where(i => i.ErrorType == filters.ErrorType);
            }

            if (!string.IsNullOrEmpty(filters.ErrorComment))
            {
                q = q.Where(i => i.ErrorComment == filters.ErrorComment);
            }

            // Ordering by CreationTime then Id keeps Skip/Take pages stable across calls;
            // SkipCount defaults to 0.
            return q.OrderBy(i => i.CreationTime).ThenBy(i => i.Id).Skip(filters.SkipCount ?? 0).Take(filters.MaxItems).ToListAsync();
        }, q => q.Include(i => i.Queue), _user);
        return items.Select(ToApiData).ToList();
    }

    /// <summary>
    /// Selects only the status; null when no item has that id.
    /// </summary>
    public Task<QueueItemStatus?> GetQueueItemStatus(long id) =>
        _factory.QueryAsync<DataQueueItem, QueueItemStatus?>(q => q.Where(i => i.Id == id).Select(i => (QueueItemStatus?)i.Status).FirstOrDefaultAsync(), user: _user);

    /// <summary>
    /// Ends the processing of the item: processed, or failed with the error; an item failed other
    /// than by a business error, of a queue with retries left, is marked retried and a copy is queued again after the retry delay
    /// (at the end of the queue when the queue says so).
    /// </summary>
    /// <exception cref="QueueItemStatusException">the item is not being processed</exception>
    public Task ConfirmQueueItemProcessFinish(DataQueueItemConfirmModel model) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // Queue is included because the retry decision below reads its settings.
            var item = await db.FindAsync<DataQueueItem>(i => i.Id == model.Id, q => q.Include(i => i.Queue))
                       ?? throw new ItemNotFoundException($"Queue item {model.Id} not found");
            // Only Processing items can be confirmed, so confirming the same item a second time
            // throws.
            if (item.Status != QueueItemStatus.Processing)
            {
                throw new QueueItemStatusException($"Queue item {item.Id} is not being processed (status {item.Status})");
            }

            var now = DateTime.UtcNow;
            item.ProcessEndTime = item.UpdateTime = now;
            // A null OutputData keeps what the item already had.
            item.OutputData = model.OutputData ?? item.OutputData;
            // DurationTotal runs from creation to now in seconds and so includes waiting time;
            // DurationProcess runs only from ProcessStartTime and is null when that was never set.
            item.DurationTotal = (now - item.CreationTime).TotalSeconds;
            item.DurationProcess = item.ProcessStartTime == null ? null : (now - item.ProcessStartTime.Value).TotalSeconds;
            // SlaTotal is in minutes and durations in seconds: SlaTotal 30 gives 1800 s, so an
            // item created at 10:00 and confirmed at 10:45 has DurationTotal 2700 and is flagged.
            // With no SlaTotal the flag is false.
            item.SlaTotalFailed = item.SlaTotal != null && item.DurationTotal > item.SlaTotal * 60;
            if (model.IsSuccess)
            {
                item.Status = QueueItemStatus.Processed;
            }
            else
            {
                item.ErrorType = model.ErrorType;
                item.ErrorComment = model.ErrorComment;
                item.ErrorDetails = model.ErrorDetails;
                var queue = item.Queue;
                // Example with MaxRetries 3: the original (CurrentRetryNumber null, read as 0) is
                // retried and its copy gets 1; copies at 1 and 2 are retried in turn; a copy at 3
                // fails for good. Business errors and queues without UseRetries fail at once.
                if (queue.UseRetries && model.ErrorType != QueueItemErrorType.Business && (item.CurrentRetryNumber ?? 0) < queue.MaxRetries)
                {
                    item.Status = QueueItemStatus.Retried;
                    // A RetryDelay of 0 or less gives no postpone date, so Retry makes the copy
                    // New and due at once; 5 makes it Postponed until now plus 5 minutes.
                    var postpone = queue.RetryDelay > 0 ? now.AddMinutes(queue.RetryDelay) : (DateTime?)null;
                    // The copy's creation time sets its place in the take order: now puts it
                    // behind the items already waiting, while the original creation time keeps its
                    // old place. The original keeps its error fields and the Retried status.
                    db.Insert(Retry(item, postpone, item.DeadlineDate, queue.PutRetriedElementsAtTheEnd ? now : item.CreationTime));
                }
                else
                {
                    item.Status = QueueItemStatus.Failed;
                }
            }

            await db.CommitAsync();
        });

    /// <summary>
    /// Delegates to a DataQueueItemsService built on the same factory and user.
    /// </summary>
    public Task CancelQueueItem(long id, string? comment) => new DataQueueItemsService(_factory, _user).CancelQueueItem(id, comment);

    /// <summary>
    /// Marks the timed-out item retried and queues a copy of it again.
    /// </summary>
    /// <exception cref="QueueItemStatusException">the item has not timed out</exception>
    public Task RetryTimedOutItem(long id, DateTime? postponeDate, DateTime? deadlineDate) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // The queue is not loaded and MaxRetries is not consulted; the copy's retry number
            // still goes up by one.
            var item = await db.FindAsync<DataQueueItem>(i => i.Id == id) ?? throw new ItemNotFoundException($"Queue item {id} not found");
            if (item.Status != QueueItemStatus.TimedOut)
            {
                throw new QueueItemStatusException($"Queue item {id} has not timed out (status {item.Status})");
            }

            item.Status = QueueItemStatus.Retried;
            item.UpdateTime = DateTime.UtcNow;
            // A null deadlineDate keeps the original deadline; the copy is created now, so it goes
            // behind the waiting items, and it is Postponed only when postponeDate is later than
            // now.
            db.Insert(Retry(item, postponeDate, deadlineDate ?? item.DeadlineDate, DateTime.UtcNow));
            await db.CommitAsync();
        });

    /// <summary>
    /// A null comment clears the stored one.
    /// </summary>
    public Task SetCommentForElement(long id, string? comment) => ChangeItemAsync(id, item => item.Comment = comment);

    /// <exception cref="QueueItemStatusException">the item is no longer waiting</exception>
    public Task PostponeElement(long id, DateTime postponeDate, int? priority) =>
        ChangeItemAsync(id, item =>
        {
            // Only items not yet taken can be postponed; Draft, Processing and finished items
            // throw inside ChangeItemAsync before CommitAsync, so nothing is saved.
            if (item.Status is not (QueueItemStatus.New or QueueItemStatus.Ready or QueueItemStatus.Postponed))
            {
                throw new QueueItemStatusException($"Queue item {id} cannot be postponed in status {item.Status}");
            }

            // A new priority is validated before the status changes; without one the stored
            // priority is checked and kept.
            EnsurePriority(priority ?? item.Priority);
            item.Status = QueueItemStatus.Postponed;
            item.PostponeDate = postponeDate;
            item.Priority = priority ?? item.Priority;
        });

    /// <summary>
    /// Casting an int to the enum never fails on its own, so Enum.IsDefined is what rejects values
    /// that are not QueueItemPriority members.
    /// </summary>
    private static void EnsurePriority(int priority)
    {
        if (!Enum.IsDefined((QueueItemPriority)priority))
        {
            throw new ArgumentException("The value for \"priority\" should be in the range 0-2.");
        }
    }

    /// <exception cref="QueueItemStatusException">the item is not a draft</exception>
    public Task ChangeElementStatusFromDraftToNewAsync(long queueItemId, Dictionary<string, object> inputData) =>
        ChangeItemAsync(queueItemId, item =>
        {
            if (item.Status != QueueItemStatus.Draft)
            {
                throw new QueueItemStatusException($"Queue item {queueItemId} is not a draft (status {item.Status})");
            }

            item.UpdateInputData(inputData);
            // Same rule as PushElementToQueue: a future PostponeDate gives Postponed, a null or
            // past one gives New.
            item.Status = item.PostponeDate > DateTime.UtcNow ? QueueItemStatus.Postponed : QueueItemStatus.New;
        });

    /// <summary>
    /// Loads the item by id without its Queue, throws for an unknown id, applies change, stamps
    /// UpdateTime and commits in one transaction; an exception thrown by change skips the commit.
    /// </summary>
    private Task ChangeItemAsync(long id, Action<DataQueueItem> change) =>
        _factory.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync<DataQueueItem>(i => i.Id == id) ?? throw new ItemNotFoundException($"Queue item {id} not found");
            change(item);
            item.UpdateTime = DateTime.UtcNow;
            await db.CommitAsync();
        });

    /// <summary>
    /// Builds a new item from the given one, copying payload, priority, reference and SLA but not
    /// status, errors, output or timings. Its status follows postponeDate: later than now gives
    /// Postponed, null or past gives New. The retry number is the original's plus one, with null
    /// counted as 0.
    /// </summary>
    private static DataQueueItem Retry(DataQueueItem item, DateTime? postponeDate, DateTime? deadlineDate, DateTime creationTime) => new()
    {
        DataQueueId = item.DataQueueId,
        Status = postponeDate > DateTime.UtcNow ? QueueItemStatus.Postponed : QueueItemStatus.New,
        CreationTime = creationTime,
        Data = item.Data,
        InputData = item.InputData,
        Table = item.Table,
        Priority = item.Priority,
        PostponeDate = postponeDate,
        DeadlineDate = deadlineDate,
        Comment = item.Comment,
        Reference = item.Reference,
        SlaTotal = item.SlaTotal,
        CurrentRetryNumber = (item.CurrentRetryNumber ?? 0) + 1,
        LastRetryTime = DateTime.UtcNow,
    };

    /// <summary>
    /// A reference is unique among the queue's items in its unique statuses when the queue keeps
    /// references unique, and among all its items when the caller asks for it.
    /// </summary>
    private async Task EnsureUniqueReferenceAsync(DataQueue queue, string? reference, bool uniqueRequested)
    {
        // Nothing to check for a null or empty reference, or when the queue does not keep
        // references unique and the caller did not ask.
        if (string.IsNullOrEmpty(reference) || (!queue.UseUniqueStrategy && !uniqueRequested))
        {
            return;
        }

        // UniqueStatuses is a comma-separated list of status numbers, and a non-integer entry
        // makes int.Parse throw. When the queue's strategy is on it decides the statuses even if
        // the caller asked for uniqueness, and an empty list makes the check below never match.
        // Without the strategy every status counts.
        var statuses = queue.UseUniqueStrategy
            ? (queue.UniqueStatuses ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => (QueueItemStatus)int.Parse(s)).ToList()
            : Enum.GetValues<QueueItemStatus>().ToList();
        if (await _factory.HasAnyAsync<DataQueueItem>(i => i.DataQueueId == queue.Id && i.Reference == reference && statuses.Contains(i.Status)))
        {
            throw new DataQueueItemReferenceIsNotUniqueException($"Reference {reference} is not unique in queue {queue.Name}");
        }
    }

    /// <summary>
    /// Reads item.Queue, so callers must load the Queue navigation first.
    /// </summary>
    private static QueueItemApiData ToApiData(DataQueueItem item) => new()
    {
        Id = item.Id,
        Status = item.Status,
        CreationTime = item.CreationTime,
        ProcessStartTime = item.ProcessStartTime,
        ProcessEndTime = item.ProcessEndTime,
        Data = item.Data,
        Priority = item.Priority,
        PostponeDate = item.PostponeDate,
        DeadlineDate = item.DeadlineDate,
        Comment = item.Comment,
        Reference = item.Reference,
        ErrorType = item.ErrorType,
        ErrorComment = item.ErrorComment,
        ErrorDetails = item.ErrorDetails,
        CurrentRetryNumber = item.CurrentRetryNumber,
        LastRetryTime = item.LastRetryTime,
        InputData = item.InputData,
        OutputData = item.OutputData,
        Table = item.Table,
        DurationTotal = item.DurationTotal,
        DurationProcess = item.DurationProcess,
        SlaTotal = item.SlaTotal,
        SlaTotalFailed = item.SlaTotalFailed,
        MaxQueueRetries = item.Queue.MaxRetries,
    };
}
