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

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work started and stopped by users: the user must be allowed to run the work definition and see
/// its access group. Starting queues a work item; stopping tells the agents of the running items.
/// </summary>
public class UserWorksService : IUserWorksService
{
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

    public Task StopWorkItemAsync(long workItemId) => throw new NotImplementedException();

    public Task SoftStopWorkItemAsync(long workItemId) => throw new NotImplementedException();

    public Task CancelWorkItemAsync(long workItemId) => throw new NotImplementedException();
}
