using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Tells the work definitions list that a work item changed its state: the item's new state, and
/// the counts of its work definition's queued (New) and running (InWork) items.
/// </summary>
internal static class WorkStatusEvents
{
    public static async Task SendAsync(IDataEventHubService hub, IMasterDatabaseFactory database, long workItemId, long workDefinitionId,
        WorkStatus status, DateTime statusTime)
    {
        await hub.WorkDefinitionStatusUpdateAsync(workItemId, workDefinitionId, status, statusTime);
        var newCount = await database.CountAsync<WorkItem>(i => i.WorkDefinitionId == workDefinitionId && i.WorkStatus == WorkStatus.New);
        var processingCount = await database.CountAsync<WorkItem>(i => i.WorkDefinitionId == workDefinitionId && i.WorkStatus == WorkStatus.InWork);
        await hub.WorkQueuesStatusUpdateAsync(workDefinitionId, newCount, processingCount);
    }
}
