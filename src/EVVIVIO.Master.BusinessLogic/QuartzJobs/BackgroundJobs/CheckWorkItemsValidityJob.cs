/*
 * Finds work items that can no longer proceed and ends them in one transaction. New items whose
 * work definition is deleted become aborted. Items in deploy or in work that have no agent, or
 * whose agent has another current work item, become failed. Each failed item also closes the open
 * licence utilisation identified by its agent name and work definition, which frees that licence
 * for dispatch. The first query loads each item's agent so that the agent name is still at hand
 * while the item is being ended.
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
/// Ends work items that can no longer run: queued items whose work definition was deleted are
/// aborted, and deploying or running items whose agent no longer runs them fail, giving back their
/// licence.
/// </summary>
[DisallowConcurrentExecution]
public class CheckWorkItemsValidityJob : MasterJob<CheckWorkItemsValidityJob>
{
    public static readonly JobKey Key = new(nameof(CheckWorkItemsValidityJob), Group);

    public const string DeletedDefinitionResult = "The work definition was deleted.";
    public const string AgentLostResult = "The agent no longer runs the work item.";

    private readonly IMasterDatabaseFactory _database;

    public CheckWorkItemsValidityJob(IMasterDatabaseFactory database, ILogger<CheckWorkItemsValidityJob> logger,
        IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        var token = context.CancellationToken;

        // An item counts as lost when it has no agent or that agent's current work item points
        // elsewhere, e.g. agent 7 now runs item 42 while item 40 still says in work on agent 7.
        var invalid = await _database.QueryAsync<WorkItem>(q => q
            .Where(i => (i.WorkStatus == WorkStatus.New && i.WorkDefinition.IsDeleted)
                || ((i.WorkStatus == WorkStatus.InDeploy || i.WorkStatus == WorkStatus.InWork)
                    && (i.Agent == null || i.Agent.CurrentWorkItemId != i.Id)))
            .Include(i => i.Agent)
            .ToListAsync(token), cancellationToken: token);
        if (invalid.Count == 0)
        {
            return;
        }

        var now = _dateTimeProvider.Now;
        await _database.RunInTransactionAsync(async db =>
        {
            foreach (var found in invalid)
            {
                // The item is matched on the status the query saw as well as on its id, so an item
                // whose state changed in between is skipped rather than overwritten.
                var item = await db.FindAsync<WorkItem>(i => i.Id == found.Id && i.WorkStatus == found.WorkStatus, cancellationToken: token);
                if (item == null)
                {
                    continue;
                }

                var queued = item.WorkStatus == WorkStatus.New;
                item.WorkStatus = queued ? WorkStatus.Aborted : WorkStatus.Failed;
                item.ExecutionResult = queued ? DeletedDefinitionResult : AgentLostResult;
                item.ExecutionEndTime = now;
                if (!queued && found.Agent != null)
                {
                    var agentName = found.Agent.Name;
                    var utilization = await db.FindAsync<LicenseUtilization>(u => u.UtilizeEndTime == null
                        && u.LicenseRequester == agentName && u.WorkDefinitionId == item.WorkDefinitionId, cancellationToken: token);
                    if (utilization != null)
                    {
                        utilization.UtilizeEndTime = now;
                    }
                }
            }

            await db.CommitAsync(token);
        }, token);
        _logger.LogWarning("{Count} work items could no longer run and were ended", invalid.Count);
    }
}
