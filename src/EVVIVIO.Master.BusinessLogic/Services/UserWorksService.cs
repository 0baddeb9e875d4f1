using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work started and stopped by users: the user must be allowed to run the work definition and see
/// its access group (for single work items, see the item's work definition). Starting queues a work
/// item; a stop goes to the agent running the item, which reports the robot stopped to the agent hub.
/// </summary>
public class UserWorksService : IUserWorksService
{
    private static readonly WorkStatus[] Executing = [WorkStatus.InDeploy, WorkStatus.InWork];

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;
    private readonly IWorkService _workService;
    private readonly IAgentHubService _agentHubService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IDataEventHubService _dataEventHubService;

    public UserWorksService(IMasterDatabaseFactory databaseFactory, IMasterUser user, IWorkService workService,
        IAgentHubService agentHubService, IDateTimeProvider dateTimeProvider, IDataEventHubService dataEventHubService)
    {
        _databaseFactory = databaseFactory;
        _user = user;
        _workService = workService;
        _agentHubService = agentHubService;
        _dateTimeProvider = dateTimeProvider;
        _dataEventHubService = dataEventHubService;
    }

    public async Task<WorkStartResult> StartWorkAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken = default)
    {
        await CheckCanRunAsync(launchModel.WorkDefinitionId);
        launchModel.User ??= _user;
        return await _workService.StartAsync(launchModel, cancellationToken);
    }

    public async Task StopAsync(long workDefinitionId)
    {
        await CheckCanRunAsync(workDefinitionId);
        var items = await _databaseFactory.QueryAsync<WorkItem>(q => q
            .Where(i => i.WorkDefinitionId == workDefinitionId && Executing.Contains(i.WorkStatus) && i.Agent != null)
            .Include(i => i.Agent)
            .ToListAsync());
        foreach (var agent in items.Select(i => i.Agent!.ClientId).Distinct())
        {
            await _agentHubService.StopRobotAsync(agent);
        }
    }

    public async Task SoftStopWorkAsync(long workDefinitionId)
    {
        await CheckCanRunAsync(workDefinitionId);
        await _workService.SoftStopWorkAsync(workDefinitionId);
    }

    private async Task CheckCanRunAsync(long workDefinitionId)
    {
        var workDefinition = await _databaseFactory.GetByIdAsync<WorkDefinition>(workDefinitionId, user: _user);
        if (workDefinition == null || !await _user.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute)
            || !await _user.CheckAccessGroupAsync(workDefinition.AccessGroupId, PermissionEnum.WorkDefinitionExecute))
        {
            throw new NotAuthorizedException($"The user may not run or stop work definition {workDefinitionId}.");
        }
    }

    /// <exception cref="TaskQueueItemNotFoundException">no such work item</exception>
    /// <exception cref="TaskHistoryNotFoundException">the work item does not run on an agent</exception>
    public async Task StopWorkItemAsync(long workItemId)
    {
        var item = await GetExecutingItemAsync(workItemId);
        await _agentHubService.StopRobotAsync(item.Agent!.ClientId);
    }

    /// <summary>
    /// The robot reads the soft stop flag and finishes at its next safe point.
    /// </summary>
    /// <exception cref="TaskQueueItemNotFoundException">no such work item</exception>
    /// <exception cref="TaskHistoryNotFoundException">the work item does not run on an agent</exception>
    public async Task SoftStopWorkItemAsync(long workItemId)
    {
        await GetExecutingItemAsync(workItemId);
        await UpdateItemAsync(workItemId, i => Executing.Contains(i.WorkStatus), i => i.SoftStopFlag = true,
            () => new TaskHistoryNotFoundException(workItemId));
    }

    /// <summary>
    /// A queued work item is not run.
    /// </summary>
    /// <exception cref="TaskQueueItemNotFoundException">no queued work item has the id</exception>
    public async Task CancelWorkItemAsync(long workItemId)
    {
        var item = await GetItemAsync(workItemId);
        var now = _dateTimeProvider.Now;
        await UpdateItemAsync(workItemId, i => i.WorkStatus == WorkStatus.New, i =>
        {
            i.WorkStatus = WorkStatus.Aborted;
            i.ExecutionEndTime = now;
            i.ExecutionResult = $"Cancelled by {_user.Login}.";
        }, () => new TaskQueueItemNotFoundException(workItemId));
        await WorkStatusEvents.SendAsync(_dataEventHubService, _databaseFactory, workItemId, item.WorkDefinitionId, WorkStatus.Aborted, now);
    }

    /// <exception cref="TaskQueueItemNotFoundException">no such work item</exception>
    /// <exception cref="NotAuthorizedException">the user may not see the item's work definition</exception>
    private async Task<WorkItem> GetItemAsync(long workItemId)
    {
        var item = await _databaseFactory.GetByIdAsync<WorkItem>(workItemId, q => q.Include(i => i.Agent))
                   ?? throw new TaskQueueItemNotFoundException(workItemId);
        if (!await _databaseFactory.HasAnyAsync<WorkDefinition>(w => w.Id == item.WorkDefinitionId, _user))
        {
            throw new NotAuthorizedException($"The user may not act on work item {workItemId}.");
        }

        return item;
    }

    private async Task<WorkItem> GetExecutingItemAsync(long workItemId)
    {
        var item = await GetItemAsync(workItemId);
        return Executing.Contains(item.WorkStatus) && item.Agent != null ? item : throw new TaskHistoryNotFoundException(workItemId);
    }

    /// <summary>
    /// Changes the work item if it is still in the state <paramref name="state"/> says, else throws
    /// what <paramref name="notFound"/> gives.
    /// </summary>
    private Task UpdateItemAsync(long workItemId, Func<WorkItem, bool> state, Action<WorkItem> change, Func<Exception> notFound) =>
        _databaseFactory.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync<WorkItem>(i => i.Id == workItemId);
            if (item == null || !state(item))
            {
                throw notFound();
            }

            change(item);
            await db.CommitAsync();
        });
}
