/*
 * Starts, stops and finishes work items. StartAsync checks the work definition and its queue,
 * optionally checks licences and agents through ValidateResourcesAsync, inserts the item as New
 * and then sends a status event. SoftStopWorkAsync flags running items and aborts queued ones.
 * WriteRobotFinishedAsync records an agent's report, requeues or closes the item, then frees its
 * resources. Every status event is sent only after its transaction has committed, and Executing is
 * the one list of running statuses that the queries share.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The life of work items: a start queues a new item in the work definition's work queue (status
/// New) for dispatch to an agent; agents report it finished; a soft stop lets running items finish
/// and drops the queued ones.
/// </summary>
public class WorkService : IWorkService
{
    /// <summary>
    /// Stored as the ExecutionResult of queued items that a soft stop aborts.
    /// </summary>
    public const string SoftStopResult = "Not run: the work definition was stopped softly.";

    /// <summary>
    /// The statuses that count as running.
    /// </summary>
    private static readonly WorkStatus[] Executing = [WorkStatus.InDeploy, WorkStatus.InWork];

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IWorkItemResourcesManager _resourcesManager;
    private readonly ICompetitiveLicenseManager _licenseManager;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IDataEventHubService _dataEventHubService;
    private readonly ILogger<WorkService> _logger;

    public WorkService(IMasterDatabaseFactory databaseFactory, IWorkItemResourcesManager resourcesManager,
        ICompetitiveLicenseManager licenseManager, IDateTimeProvider dateTimeProvider, IDataEventHubService dataEventHubService,
        ILogger<WorkService> logger)
    {
        _databaseFactory = databaseFactory;
        _resourcesManager = resourcesManager;
        _licenseManager = licenseManager;
        _dateTimeProvider = dateTimeProvider;
        _dataEventHubService = dataEventHubService;
        _logger = logger;
    }

    /// <summary>
    /// A refused start never throws here; it only logs a warning naming the definition, the start
    /// type and the status.
    /// </summary>
    public async Task HandleWorkStartAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken)
    {
        var result = await StartAsync(launchModel, cancellationToken);
        if (result.WorkItemStartStatus != WorkItemStartStatus.Queued)
        {
            _logger.LogWarning("Work definition {WorkDefinitionId} was not started ({StartType}): {Status}",
                launchModel.WorkDefinitionId, launchModel.StartType, result.WorkItemStartStatus);
        }
    }

    public async Task<WorkStartResult> StartAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken = default)
    {
        var user = launchModel.User;
        // The definition is looked up as launchModel.User, which may be null. A definition marked
        // deleted counts as not found.
        var workDefinition = await _databaseFactory.QuerySingleAsync<WorkDefinition>(q => q
                .Where(w => w.Id == launchModel.WorkDefinitionId && !w.IsDeleted)
                .FirstOrDefaultAsync(cancellationToken),
            q => q.Include(w => w.WorkQueue!).ThenInclude(w => w.WorkQueueRobotLicenses), user, cancellationToken);
        if (workDefinition == null)
        {
            return new WorkStartResult { WorkItemStartStatus = WorkItemStartStatus.WorkDefinitionNotFound };
        }

        if (workDefinition.WorkQueue == null)
        {
            return new WorkStartResult { WorkItemStartStatus = WorkItemStartStatus.NoWorkQueue };
        }

        // With ValidateResources off, the item is queued even when no licence or agent could run
        // it.
        if (launchModel.ValidateResources)
        {
            var status = await ValidateResourcesAsync(workDefinition, cancellationToken);
            if (status != WorkItemStartStatus.Queued)
            {
                return new WorkStartResult { WorkItemStartStatus = status };
            }
        }

        var workItem = new WorkItem
        {
            WorkDefinitionId = workDefinition.Id,
            WorkQueueId = workDefinition.WorkQueue.Id,
            WorkStatus = WorkStatus.New,
            StartType = launchModel.StartType,
            UserLaunchId = user?.Id,
            UserLaunchName = user?.Login,
            CreationTime = _dateTimeProvider.Now,
            SentParameters = launchModel.SentParameters?.TaskParameters.Count > 0 ? JsonSerializer.Serialize(launchModel.SentParameters) : null,
        };
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(workItem);
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        // The event is sent after the commit, when workItem.Id holds the new id, so a failed
        // insert sends no event.
        await WorkStatusEvents.SendAsync(_dataEventHubService, _databaseFactory, workItem.Id, workDefinition.Id, workItem.WorkStatus, workItem.CreationTime);
        return new WorkStartResult { WorkItemStartStatus = WorkItemStartStatus.Queued, WorkItemId = workItem.Id };
    }

    /// <summary>
    /// Returns each work definition that has at least one InDeploy or InWork item, once.
    /// </summary>
    public Task<List<long>> GetAllExecutingWorkDefinitionIds() =>
        _databaseFactory.QueryAsync<WorkItem, List<long>>(q => q
            .Where(i => Executing.Contains(i.WorkStatus))
            .Select(i => i.WorkDefinitionId)
            .Distinct()
            .ToListAsync());

    /// <summary>
    /// Running items get the soft stop flag (the robot reads it and finishes at its next safe
    /// point); items still queued are not run.
    /// </summary>
    public async Task SoftStopWorkAsync(long workDefinitionId)
    {
        // Loads the definition's queued and running items. With none, there is nothing to write or
        // send.
        var items = await _databaseFactory.QueryAsync<WorkItem>(q => q
            .Where(i => i.WorkDefinitionId == workDefinitionId && (i.WorkStatus == WorkStatus.New || Executing.Contains(i.WorkStatus)))
            .ToListAsync());
        if (items.Count == 0)
        {
            return;
        }

        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var item in items)
            {
                item.SoftStopFlag = true;
                // Running items keep their status and only get the flag. Queued items are aborted
                // at once, with an end time and a result.
                if (item.WorkStatus == WorkStatus.New)
                {
                    item.WorkStatus = WorkStatus.Aborted;
                    item.ExecutionEndTime = _dateTimeProvider.Now;
                    item.ExecutionResult = SoftStopResult;
                }

                db.Update(item);
            }

            await db.CommitAsync();
        });
        // Events go only for the items aborted here. Running items change status later, when their
        // finish is written.
        foreach (var item in items.Where(i => i.WorkStatus == WorkStatus.Aborted))
        {
            await WorkStatusEvents.SendAsync(_dataEventHubService, _databaseFactory, item.Id, workDefinitionId, item.WorkStatus, item.ExecutionEndTime!.Value);
        }
    }

    /// <summary>
    /// Records the outcome and frees the agent and licence. A work item whose agent went away
    /// before it finished (reported as <see cref="WorkStatus.InDeploy"/>) goes back to the queue.
    /// </summary>
    public async Task WriteRobotFinishedAsync(WorkItemFinishModel model)
    {
        // A detached copy of the ids, the agent and the final status, taken inside the transaction
        // for the release and the event that follow it. The agent is copied before a requeue
        // clears it, so ReleaseAsync still sees which agent to free.
        WorkItem? finished = null;
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync<WorkItem>(i => i.Id == model.WorkItemId)
                       ?? throw new ItemNotFoundException($"Work item {model.WorkItemId} not found");
            finished = new WorkItem { Id = item.Id, AgentId = item.AgentId, WorkDefinitionId = item.WorkDefinitionId };
            // An InDeploy report puts the item back to New with no agent or start time, so it can
            // be dispatched again. Any other status is stored as given, together with the end
            // time.
            if (model.Status == WorkStatus.InDeploy)
            {
                item.WorkStatus = WorkStatus.New;
                item.AgentId = null;
                item.ExecutionStartTime = null;
            }
            else
            {
                item.WorkStatus = model.Status;
                item.ExecutionEndTime = _dateTimeProvider.Now;
            }

            // Joins the reason and the error details with a newline and skips empty ones. Reason
            // "Timeout" with null details gives "Timeout", and both empty give an empty string.
            item.ExecutionResult = string.Join(Environment.NewLine, new[] { model.Reason, model.ErrorDetails }.Where(t => !string.IsNullOrEmpty(t)));
            finished.WorkStatus = item.WorkStatus;
            await db.CommitAsync();
        });

        // Runs only after a successful commit. A missing item throws inside the transaction, and
        // nothing is released.
        await _resourcesManager.ReleaseAsync(finished!);
        await WorkStatusEvents.SendAsync(_dataEventHubService, _databaseFactory, finished!.Id, finished.WorkDefinitionId, finished.WorkStatus, _dateTimeProvider.Now);
    }

    public async Task SetClientVersionAsync(long workItemId, string agentVersion)
    {
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync<WorkItem>(i => i.Id == workItemId)
                       ?? throw new ItemNotFoundException($"Work item {workItemId} not found");
            item.AgentVersion = agentVersion;
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Queued means both checks passed. At least one of the queue's licences must be among those
    /// the licence manager reports valid. Then at least one agent not marked deleted must belong to
    /// one of the definition's agent groups.
    /// </summary>
    private async Task<WorkItemStartStatus> ValidateResourcesAsync(WorkDefinition workDefinition, CancellationToken cancellationToken)
    {
        var queueLicenseIds = workDefinition.WorkQueue!.WorkQueueRobotLicenses.Select(l => l.RobotLicenseId).ToHashSet();
        var validLicenses = await _licenseManager.GetValidRobotLicensesAsync();
        if (!validLicenses.Any(l => queueLicenseIds.Contains(l.Id)))
        {
            return WorkItemStartStatus.NoValidLicense;
        }

        var groupIds = workDefinition.AgentGroupIds;
        // Agents are counted as SystemMasterUser, whose access group checks always pass, so the
        // caller's scope does not hide any agents. An empty group list finds none and gives
        // NoAgents.
        var hasAgent = await _databaseFactory.HasAnyAsync<Agent>(a => !a.IsDeleted && a.AgentGroups.Any(g => groupIds.Contains(g.Id)),
            SystemMasterUser.Create(), cancellationToken);
        return hasAgent ? WorkItemStartStatus.Queued : WorkItemStartStatus.NoAgents;
    }
}
