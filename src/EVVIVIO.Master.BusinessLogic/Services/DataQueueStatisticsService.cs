/*
 * Builds a queue's summary from one query followed by aggregation in memory. The query loads the
 * times of items that are New or Processing, that started in the last 24 hours, or that ended
 * within the period or the last day. Both the day figures and the period figures are then drawn
 * from that one list. A queue the user cannot see yields an empty list and all zeros.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Figures of a data queue: the items new and being processed now, the average waiting and
/// processing times and SLA failures of the last 24 hours, and the outcomes of the items finished
/// in the chosen period (all time when none).
/// </summary>
public class DataQueueStatisticsService : IDataQueueStatisticsService
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public DataQueueStatisticsService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public async Task<DataQueueSummaryStatistics> GetStatisticsByDataQueueAsync(long dataQueueId, Period? period)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        var now = DateTime.UtcNow;
        var dayStart = now.AddDays(-1);
        // Only Period.Day sets a start, and any other value or null means all time. Example:
        // Period.Day at 12:00 covers items that ended since 12:00 the day before.
        DateTime? periodStart = period == Period.Day ? dayStart : null;
        var items = await _factory.QueryAsync<DataQueueItem, List<ItemTimes>>(q => q
            .Where(i => i.DataQueueId == dataQueueId && (groups == null || i.Queue.AccessGroupId == null || groups.Contains(i.Queue.AccessGroupId)))
            .Where(i => i.Status == QueueItemStatus.New || i.Status == QueueItemStatus.Processing
                        || (i.ProcessStartTime != null && i.ProcessStartTime >= dayStart)
                        || (i.ProcessEndTime != null && (periodStart == null || i.ProcessEndTime >= periodStart || i.ProcessEndTime >= dayStart)))
            .Select(i => new ItemTimes(i.Status, i.ErrorType, i.CreationTime, i.ProcessStartTime, i.ProcessEndTime, i.SlaTotalFailed))
            .ToListAsync());

        // Items that ended in the last 24 hours, whatever their status; a null End fails the
        // comparison and is left out.
        var day = items.Where(i => i.End >= dayStart).ToList();
        var inPeriod = items.Where(i => i.End != null && (periodStart == null || i.End >= periodStart)).ToList();
        return new DataQueueSummaryStatistics
        {
            NewCountAllPeriod = items.Count(i => i.Status == QueueItemStatus.New),
            ProcessingCountAllPeriod = items.Count(i => i.Status == QueueItemStatus.Processing),
            AverageTimeInQueueDayPeriod = Average(items.Where(i => i.Start >= dayStart).Select(i => i.Start!.Value - i.Created)),
            AverageProcessingTimeDayPeriod = Average(day.Where(i => i.Start != null).Select(i => i.End!.Value - i.Start!.Value)),
            SlaTotalFailedCountDayPeriod = day.Count(i => i.SlaFailed),
            ProcessedCountForPeriod = inPeriod.Count(i => i.Status == QueueItemStatus.Processed),
            BusinessErrorCountForPeriod = inPeriod.Count(i => i.Status == QueueItemStatus.Failed && i.ErrorType == QueueItemErrorType.Business),
            TechnicalErrorCountForPeriod = inPeriod.Count(i => i.Status is QueueItemStatus.Failed or QueueItemStatus.Retried && i.ErrorType != QueueItemErrorType.Business),
            TimeoutCountForPeriod = inPeriod.Count(i => i.Status == QueueItemStatus.TimedOut),
            CanceledCountForPeriod = inPeriod.Count(i => i.Status == QueueItemStatus.Canceled),
            AverageTimeInQueueForPeriod = Average(inPeriod.Where(i => i.Start != null).Select(i => i.Start!.Value - i.Created)),
            AverageProcessingTimeForPeriod = Average(inPeriod.Where(i => i.Start != null).Select(i => i.End!.Value - i.Start!.Value)),
            SlaTotalFailedCountForPeriod = inPeriod.Count(i => i.SlaFailed),
        };
    }

    /// <summary>
    /// Averages the ticks as a double and truncates to whole ticks, and an empty input gives zero
    /// instead of throwing. Example: 2 s and 4 s average to 3 s.
    /// </summary>
    private static TimeSpan Average(IEnumerable<TimeSpan> spans)
    {
        var list = spans.ToList();
        return list.Count == 0 ? TimeSpan.Zero : TimeSpan.FromTicks((long)list.Average(s => s.Ticks));
    }

    /// <summary>
    /// Holds only the fields the figures need, so the query loads no whole entities.
    /// </summary>
    private sealed record ItemTimes(QueueItemStatus Status, QueueItemErrorType? ErrorType, DateTime Created, DateTime? Start, DateTime? End, bool SlaFailed);
}
