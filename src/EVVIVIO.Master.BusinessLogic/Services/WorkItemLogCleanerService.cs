/*
 * Runs one log query twice through the factory: once to count the selected logs and once to find
 * the newest time among them.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Counts the work item logs a cleaning would delete: the oldest <see cref="CleanerSettings.LogsCount"/>
/// logs (all when zero) written before <see cref="CleanerSettings.DateTo"/> (any time when null).
/// </summary>
public class WorkItemLogCleanerService : IWorkItemLogCleanerService
{
    private readonly IMasterDatabaseFactory _factory;

    public WorkItemLogCleanerService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    public Task<LogsStatistic> GetLogsStatisticAsync(CleanerSettings settings) =>
        _factory.QueryAsync<WorkItemLog, LogsStatistic>(async q =>
        {
            var dateTo = settings.DateTo is { } date ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : (DateTime?)null;
            // Ordering by time, then id, makes Take keep the same oldest logs when several share a
            // time.
            var selected = q.Where(l => dateTo == null || l.Time < dateTo).OrderBy(l => l.Time).ThenBy(l => l.Id).AsQueryable();
            if (settings.LogsCount > 0)
            {
                // With 1000 older logs and LogsCount 100, the count is 100 and the last time is
                // that of the hundredth oldest.
                selected = selected.Take(settings.LogsCount);
            }

            var count = await selected.LongCountAsync();
            // The nullable cast makes MaxAsync give null on an empty selection instead of
            // throwing.
            var last = await selected.Select(l => (DateTime?)l.Time).MaxAsync();
            return new LogsStatistic(count, last);
        });
}
