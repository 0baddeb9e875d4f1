/*
 * Marks data queue items as timed out in two passes, both compared against one captured now. A
 * read-only query collects the ids of new items whose deadline has passed, and of processing items
 * whose start time plus their queue's maximum execution time lies before now. One transaction then
 * loads each id again, skips it unless it is still new or processing, and stamps the timed-out
 * status and the end and update times.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Times out data queue items: new items past their deadline, and items processed longer than
/// their queue's maximum execution time (minutes; 0 means no limit).
/// </summary>
[DisallowConcurrentExecution]
public class CheckQueueItemsTimeOutJob : MasterJob<CheckQueueItemsTimeOutJob>
{
    public static readonly JobKey Key = new(nameof(CheckQueueItemsTimeOutJob), Group);

    private readonly IMasterDatabaseFactory _database;

    public CheckQueueItemsTimeOutJob(IMasterDatabaseFactory database, ILogger<CheckQueueItemsTimeOutJob> logger,
        IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        var token = context.CancellationToken;
        var now = _dateTimeProvider.Now;

        // Worked example: an item that started processing at 10:00 in a queue with a maximum of 30
        // minutes is selected once now is past 10:30. A queue maximum of 0 leaves processing items
        // out of the check entirely.
        var ids = await _database.QueryAsync<DataQueueItem, List<long>>(q => q
            .Where(i => (i.Status == QueueItemStatus.New && i.DeadlineDate != null && i.DeadlineDate < now)
                || (i.Status == QueueItemStatus.Processing && i.ProcessStartTime != null && i.Queue.MaxExecutionTime > 0
                    && i.ProcessStartTime.Value.AddMinutes(i.Queue.MaxExecutionTime) < now))
            .Select(i => i.Id)
            .ToListAsync(token), cancellationToken: token);
        if (ids.Count == 0)
        {
            return;
        }

        await _database.RunInTransactionAsync(async db =>
        {
            foreach (var id in ids)
            {
                var item = await db.FindAsync<DataQueueItem>(i => i.Id == id, cancellationToken: token);
                // The status is checked again because the item may have changed between the query
                // and the transaction, for instance by finishing meanwhile; such items are left as
                // they are.
                if (item == null || item.Status is not (QueueItemStatus.New or QueueItemStatus.Processing))
                {
                    continue;
                }

                item.Status = QueueItemStatus.TimedOut;
                item.ProcessEndTime = now;
                item.UpdateTime = now;
            }

            await db.CommitAsync(token);
        }, token);
        _logger.LogInformation("{Count} data queue items timed out", ids.Count);
    }
}
