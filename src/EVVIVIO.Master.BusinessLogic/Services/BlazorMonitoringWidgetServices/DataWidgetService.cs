/*
 * Builds the data-queue widget from two results: a name-sorted list of queues for its selector,
 * and counts by status of the queue items created within a period. The stat method first loads the
 * ids of the queues returned for the current user, then counts only items in those queues, so
 * visibility comes from that first query. Every status gets an item, with 0 when none were found.
 */
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// Items of the data queues the user may see, created in the period, by status.
/// </summary>
public class DataWidgetService : IDataWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public DataWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    /// <summary>
    /// Queues are ordered by name, and the anonymous projection is turned into tuples in memory
    /// before ToParameters builds the combo box list.
    /// </summary>
    public async Task<ParameterList> GetQueuesListAsync(CancellationToken cancellationToken) =>
        (await _database.QueryAsync<DataQueue, List<(long, string)>>(async q =>
            (await q.OrderBy(d => d.Name).Select(d => new { d.Id, d.Name }).ToListAsync(cancellationToken)).Select(d => (d.Id, d.Name)).ToList(),
            user: _user, cancellationToken: cancellationToken)).ToParameters();

    public async Task<IEnumerable<MonitoringDataItem>> GetQueuesStatDataAsync(DatePeriod period, long queueId, CancellationToken cancellationToken)
    {
        var since = period.Since();
        var visibleQueues = await _database.QueryAsync<DataQueue, List<long>>(q => q.Select(d => d.Id).ToListAsync(cancellationToken),
            user: _user, cancellationToken: cancellationToken);
        // A queueId of -1 selects all visible queues; any other value narrows the count to that
        // one queue, which still has to be among the visible ids.
        var counts = await _database.QueryAsync<DataQueueItem, Dictionary<QueueItemStatus, int>>(q =>
            q.Where(i => i.CreationTime >= since && visibleQueues.Contains(i.DataQueueId) && (queueId == -1 || i.DataQueueId == queueId))
                .GroupBy(i => i.Status).Select(g => new { g.Key, Count = g.Count() })
                .ToDictionaryAsync(g => g.Key, g => g.Count, cancellationToken), cancellationToken: cancellationToken);
        // Colours follow the position of the status in the enum and repeat every four, so a fifth
        // status would get Violet again.
        var colors = new[] { MonitoringSectorColor.Violet, MonitoringSectorColor.Green, MonitoringSectorColor.Orchid, MonitoringSectorColor.Gray };
        return Enum.GetValues<QueueItemStatus>().Select((s, i) => new MonitoringDataItem
        {
            Label = Localizer.Label(s.ToString()),
            Value = counts.GetValueOrDefault(s),
            Color = colors[i % colors.Length],
            Link = "/Queues",
        }).ToList();
    }
}
