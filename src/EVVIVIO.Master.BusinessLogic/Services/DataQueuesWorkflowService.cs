/*
 * Pushes and takes items of a queue chosen by id, with no user scoping the lookups. PushAsync
 * checks the reference against the statuses in UniqueStatuses when the queue's unique strategy is
 * on, then inserts a New item carrying the queue's SlaTotal. TakeNextAsync moves the next due item
 * to Processing inside one transaction and returns the entity.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class DataQueuesWorkflowService : IDataQueuesWorkflowService
{
    private readonly IMasterDatabaseFactory _factory;

    public DataQueuesWorkflowService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    public async Task<long> PushAsync(long dataQueueId, string? data, string? reference, int priority)
    {
        var queue = await _factory.GetByIdAsync<DataQueue>(dataQueueId) ?? throw new ItemNotFoundException($"Data queue {dataQueueId} not found");
        // Only the queue's own strategy triggers the check; an empty UniqueStatuses yields no
        // statuses and never finds a clash, and a non-integer entry makes int.Parse throw.
        if (queue.UseUniqueStrategy && !string.IsNullOrEmpty(reference))
        {
            var statuses = (queue.UniqueStatuses ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => (QueueItemStatus)int.Parse(s)).ToList();
            if (await _factory.HasAnyAsync<DataQueueItem>(i => i.DataQueueId == queue.Id && i.Reference == reference && statuses.Contains(i.Status)))
            {
                throw new DataQueueItemReferenceIsNotUniqueException($"Reference {reference} is not unique in queue {queue.Name}");
            }
        }

        var item = new DataQueueItem
        {
            DataQueueId = dataQueueId,
            Status = QueueItemStatus.New,
            CreationTime = DateTime.UtcNow,
            Data = data,
            Reference = reference,
            Priority = priority,
            SlaTotal = queue.SlaTotal,
        };
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(item);
            await db.CommitAsync();
        });
        // Read after CommitAsync, which gives the inserted item its id.
        return item.Id;
    }

    public async Task<DataQueueItem?> TakeNextAsync(long dataQueueId)
    {
        DataQueueItem? taken = null;
        await _factory.RunInTransactionAsync(async db =>
        {
            var now = DateTime.UtcNow;
            // Due means New, or Postponed until now or earlier; DeadlineDate is not part of this
            // filter. The order is highest priority first, then oldest CreationTime, then lowest
            // Id; null is returned when nothing is due.
            taken = await db.FindAsync<DataQueueItem>(
                i => i.DataQueueId == dataQueueId && (i.Status == QueueItemStatus.New || (i.Status == QueueItemStatus.Postponed && i.PostponeDate <= now)),
                q => q.OrderByDescending(i => i.Priority).ThenBy(i => i.CreationTime).ThenBy(i => i.Id));
            if (taken == null)
            {
                return;
            }

            taken.Status = QueueItemStatus.Processing;
            taken.ProcessStartTime = now;
            taken.UpdateTime = now;
            await db.CommitAsync();
        });
        return taken;
    }
}
