/*
 * Works through pending cleaner background processes one at a time. Each process's JSON parameters
 * pick a range of work item logs, and those logs are removed by one set-based delete. The process
 * record is then deleted in its own transaction, and the result is logged. The loop stops when
 * cancellation is requested or no new process is returned, so a single call can handle several
 * queued clean-ups in a row.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Runs the queued log clean-ups one after the other: each deletes the work item logs its settings
/// select (the same selection WorkItemLogCleanerService counts), then its record is removed.
/// </summary>
public class CleanerHostedService(
    IBackgroundProcessService backgroundProcessService,
    IMasterDatabaseFactory database,
    ILogger<CleanerHostedService> logger) : ICleanerHostedService
{
    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested
            && await backgroundProcessService.GetNewProcessAsync(BackgroundAction.Cleaner) is { } process)
        {
            // Parameters holding the JSON literal null give a default CleanerSettings instead of
            // ending the loop.
            var settings = JsonSerializer.Deserialize<CleanerSettings>(process.Parameters) ?? new CleanerSettings();
            var deleted = await database.QueryAsync<WorkItemLog, int>(q =>
            {
                // DateTo is marked as UTC without converting its value, and a null DateTo leaves
                // the time range open at the top.
                var dateTo = settings.DateTo is { } date ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : (DateTime?)null;
                // Oldest first by Time, with Id breaking ties, so a count limit always removes the
                // same oldest logs.
                var selected = q.Where(l => dateTo == null || l.Time < dateTo).OrderBy(l => l.Time).ThenBy(l => l.Id).AsQueryable();
                // A LogsCount of zero or less means no limit. Example: LogsCount 100 with 250 logs
                // before DateTo deletes the 100 oldest, while LogsCount 0 deletes all 250.
                if (settings.LogsCount > 0)
                {
                    selected = selected.Take(settings.LogsCount);
                }
                var ids = selected.Select(l => l.Id);
                // The chosen ids become a subquery of a single delete statement, so no log is
                // loaded, and the result is the number of rows deleted.
                return q.Where(l => ids.Contains(l.Id)).ExecuteDeleteAsync(cancellationToken);
            }, cancellationToken: cancellationToken);
            await database.RunInTransactionAsync(async unit =>
            {
                // The process record is removed only after its logs are deleted; if the record is
                // already gone, nothing is deleted but the commit still runs.
                var done = await unit.FindAsync<BackgroundProcess>(p => p.Id == process.Id, cancellationToken: cancellationToken);
                if (done != null)
                {
                    unit.Delete(done);
                }
                await unit.CommitAsync(cancellationToken);
            }, cancellationToken);
            logger.LogInformation("Log clean-up {Id} started by {Login} deleted {Count} work item logs", process.Id, process.Login, deleted);
        }
    }
}
