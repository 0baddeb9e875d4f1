/*
 * Frees or takes the resources of a running work item. ReleaseAsync, in one transaction, detaches
 * the item from its agent and closes the agent's open licence utilizations for the item's work
 * definition; it releases the agent lock only after the commit. GetLockedLicenseAsync moves the
 * agent's deployed item to in work and announces that status. It then returns the robot licence of
 * the agent's newest open utilization.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// A running work item holds its agent (the agent's current work item and its lock) and a robot
/// licence (an open licence utilization requested by the agent's name).
/// </summary>
public class WorkItemResourcesManager : IWorkItemResourcesManager
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IAgentLocker _agentLocker;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IDataEventHubService _dataEventHubService;

    public WorkItemResourcesManager(IMasterDatabaseFactory databaseFactory, IAgentLocker agentLocker, IDateTimeProvider dateTimeProvider,
        IDataEventHubService dataEventHubService)
    {
        _databaseFactory = databaseFactory;
        _agentLocker = agentLocker;
        _dateTimeProvider = dateTimeProvider;
        _dataEventHubService = dataEventHubService;
    }

    public async Task ReleaseAsync(WorkItem workItem)
    {
        // Items without an agent hold nothing to release, and a null item also returns here.
        if (workItem?.AgentId == null)
        {
            return;
        }

        Agent? agent = null;
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            agent = await db.FindAsync<Agent>(a => a.Id == workItem.AgentId);
            if (agent == null)
            {
                return;
            }

            // Cleared only when it still points at this item, so an agent that has moved on keeps
            // its newer item.
            if (agent.CurrentWorkItemId == workItem.Id)
            {
                agent.CurrentWorkItemId = null;
            }

            var agentName = agent.Name;
            // Open utilizations are found by the agent's name in a separate system-user query,
            // then each is loaded through db so its end time is saved by this transaction's
            // commit.
            var openIds = await _databaseFactory.QueryAsync<LicenseUtilization, List<long>>(q => q
                .Where(u => u.UtilizeEndTime == null && u.LicenseRequester == agentName && u.WorkDefinitionId == workItem.WorkDefinitionId)
                .Select(u => u.Id)
                .ToListAsync(), user: SystemMasterUser.Create());
            foreach (var id in openIds)
            {
                var utilization = await db.FindAsync<LicenseUtilization>(u => u.Id == id);
                utilization!.UtilizeEndTime = _dateTimeProvider.Now;
            }

            await db.CommitAsync();
        });

        // The lock is released after the commit, and not at all when the agent was not found.
        if (agent != null)
        {
            _agentLocker.ManualRelease(agent);
        }
    }

    /// <summary>
    /// The robot asks for its licence when it starts: from then on the agent's deployed work item is
    /// in work (the agent hub accepts its finish only then).
    /// </summary>
    public async Task<RobotLicense?> GetLockedLicenseAsync(Agent agent)
    {
        WorkItem? inWork = null;
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // Only an item in deploy moves on; a second call finds none, commits nothing and sends
            // no event.
            var item = await db.FindAsync<WorkItem>(i => i.AgentId == agent.Id && i.WorkStatus == WorkStatus.InDeploy);
            if (item != null)
            {
                item.WorkStatus = WorkStatus.InWork;
                await db.CommitAsync();
                inWork = item;
            }
        });
        if (inWork != null)
        {
            // The status event is sent after the transaction, carrying the committed status.
            await WorkStatusEvents.SendAsync(_dataEventHubService, _databaseFactory, inWork.Id, inWork.WorkDefinitionId, inWork.WorkStatus, _dateTimeProvider.Now);
        }

        // Runs whether or not an item moved; returns null when the agent has no open utilization
        // tied to a work definition.
        return await _databaseFactory.QueryAsync<LicenseUtilization, RobotLicense?>(q => q
            .Where(u => u.UtilizeEndTime == null && u.LicenseRequester == agent.Name && u.WorkDefinitionId != null)
            .OrderByDescending(u => u.UtilizeStartTime)
            .Select(u => u.RobotLicense)
            .FirstOrDefaultAsync(), user: SystemMasterUser.Create());
    }
}
