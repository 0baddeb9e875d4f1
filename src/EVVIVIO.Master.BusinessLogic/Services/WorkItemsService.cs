/*
 * Finds the work item an agent is running now, in deploy or in work, loaded with its work
 * definition and work queue, or null when the agent has none.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class WorkItemsService : IWorkItemsService
{
    private readonly IMasterDatabaseFactory _factory;

    public WorkItemsService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    public Task<WorkItem?> GetExecutingItemByAgentAsync(long agentId) =>
        _factory.QuerySingleAsync<WorkItem>(q => q
                .Where(w => w.AgentId == agentId && (w.WorkStatus == WorkStatus.InDeploy || w.WorkStatus == WorkStatus.InWork))
                .OrderByDescending(w => w.ExecutionStartTime)
                .FirstOrDefaultAsync(),
            q => q.Include(w => w.WorkDefinition).Include(w => w.WorkQueue));
}
