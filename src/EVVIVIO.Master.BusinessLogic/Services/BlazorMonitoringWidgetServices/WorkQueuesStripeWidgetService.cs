/*
 * Feeds the work-queue stripe with two results: a name-sorted list of work queues for its
 * selector, and counts by status of the work items created within a period. The stat method first
 * loads the ids of the queues returned for the current user, then counts only the items of those
 * queues. No access-group filter is applied to the items themselves.
 */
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
/// Work items of one work queue or of all (-1) created in the period, by status.
/// </summary>
public class WorkQueuesStripeWidgetService : IWorkQueuesStripeWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkQueuesStripeWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<ParameterList> GetWorkQueueListAsync(CancellationToken cancellationToken) =>
        (await _database.QueryAsync<WorkQueue, List<(long, string)>>(async q =>
            (await q.OrderBy(w => w.Name).Select(w => new { w.Id, w.Name }).ToListAsync(cancellationToken))
            .Select(w => (w.Id, w.Name)).ToList(), user: _user, cancellationToken: cancellationToken)).ToParameters();

    public async Task<IEnumerable<MonitoringDataItem>> GetWorkQueuesStatDataAsync(DatePeriod period, long primaryParameter, bool showLinkInLegend,
        CancellationToken cancellationToken)
    {
        var since = period.Since();
        var queues = await _database.QueryAsync<WorkQueue, List<long>>(q => q.Select(w => w.Id).ToListAsync(cancellationToken),
            user: _user, cancellationToken: cancellationToken);
        // A primaryParameter of -1 means all visible queues; another id narrows the count to that
        // queue, which must still be among the visible ones.
        var counts = await _database.QueryAsync<WorkItem, Dictionary<WorkStatus, int>>(q => q
            .Where(w => w.CreationTime >= since && queues.Contains(w.WorkQueueId) && (primaryParameter == -1 || w.WorkQueueId == primaryParameter))
            .GroupBy(w => w.WorkStatus).Select(g => new { g.Key, Count = g.Count() })
            .ToDictionaryAsync(g => g.Key, g => g.Count, cancellationToken), cancellationToken: cancellationToken);
        // Every status except None gets an item, in enum order; when showLinkInLegend is false,
        // each item's link is null.
        return Localizer.ByStatus(counts, Enum.GetValues<WorkStatus>().Where(s => s != WorkStatus.None),
            showLinkInLegend ? "/WorkQueues" : null);
    }
}
