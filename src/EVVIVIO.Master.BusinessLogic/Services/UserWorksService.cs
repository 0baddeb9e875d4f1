using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work started and stopped by users: the user must be allowed to run the work definition and see
/// its access group. Starting queues a work item; stopping tells the agents of the running items.
/// </summary>
public class UserWorksService : IUserWorksService
{
    public const string CancelledResult = "Not run: cancelled by a user.";

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;
    private readonly IWorkService _workService;
    private readonly IAgentHubService _agentHubService;

    public UserWorksService(IMasterDatabaseFactory databaseFactory, IMasterUser user, IWorkService workService, IAgentHubService agentHubService)
    {
        _databaseFactory = databaseFactory;
        _user = user;
        _workService = workService;
        _agentHubService = agentHubService;
    }

    public async Task<WorkStartResult> StartWorkAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken = default)
    {
        await CheckCanRunAsync(launchModel.WorkDefinitionId);
        launchModel.User ??= _user;
        return await _workService.StartAsync(launchModel, cancellationToken);
    }

    /// <summary>
    /// Tells the agents of the running work items to stop their robots; each agent reports the stop
    /// back (the item ends Aborted).
    /// </summary>
    public async Task StopAsync(long workDefinitionId)
    {
        await CheckCanRunAsync(workDefinitionId);
        var running = await _databaseFactory.QueryAsync<WorkItem>(q => q
            .Where(i => i.WorkDefinitionId == workDefinitionId && (i.WorkStatus == WorkStatus.InDeploy || i.WorkStatus == WorkStatus.InWork) && i.Agent != null)
            .Include(i => i.Agent)
            .ToListAsync());
        foreach (var item in running)
        {
            await _agentHubService.StopRobotAsync(item.Agent!.ClientId);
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

    /// <summary>
    /// Tells the agent running the work item to stop its robot; the agent reports the outcome.
    /// </summary>
    /// <exception cref="TaskHistoryNotFoundException">the work item does not run on an agent</exception>
    public async Task StopWorkItemAsync(long workItemId)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        var item = await _databaseFactory.QueryAsync<WorkItem, WorkItem?>(q => q.Where(Visible(workItemId, groups)).Include(i => i.Agent).FirstOrDefaultAsync())
                   ?? throw new TaskQueueItemNotFoundException(workItemId);
        if (!item.InProgress || item.Agent == null)
        {
            throw new TaskHistoryNotFoundException(workItemId);
        }

        await _agentHubService.StopRobotAsync(item.Agent.ClientId);
    }

    /// <exception cref="TaskHistoryNotFoundException">the work item does not run</exception>
    public Task SoftStopWorkItemAsync(long workItemId) => ChangeWorkItemAsync(workItemId, item =>
    {
        if (!item.InProgress)
        {
            throw new TaskHistoryNotFoundException(workItemId);
        }

        item.SoftStopFlag = true;
    });

    /// <exception cref="TaskQueueItemNotFoundException">the work item does not wait in its queue</exception>
    public Task CancelWorkItemAsync(long workItemId) => ChangeWorkItemAsync(workItemId, item =>
    {
        if (item.WorkStatus != WorkStatus.New)
        {
            throw new TaskQueueItemNotFoundException(workItemId);
        }

        item.WorkStatus = WorkStatus.Aborted;
        item.ExecutionEndTime = DateTime.UtcNow;
        item.ExecutionResult = CancelledResult;
    });

    /// <summary>
    /// Changes a work item of a work definition the user sees (the callers check the permission).
    /// </summary>
    private async Task ChangeWorkItemAsync(long workItemId, Action<WorkItem> change)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync(Visible(workItemId, groups)) ?? throw new TaskQueueItemNotFoundException(workItemId);
            change(item);
            db.Update(item);
            await db.CommitAsync();
        });
    }

    private static Expression<Func<WorkItem, bool>> Visible(long workItemId, List<long?>? groups) => i => i.Id == workItemId
        && (groups == null || i.WorkDefinition.AccessGroupId == null || groups.Contains(i.WorkDefinition.AccessGroupId));
}
