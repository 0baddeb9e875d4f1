using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// The work item status as the V1 task queue API names it.
/// </summary>
public static class WorkItemStatuses
{
    public static TaskQueueItemStatus Convert(WorkStatus status) => status switch
    {
        WorkStatus.None or WorkStatus.New => TaskQueueItemStatus.Pending,
        WorkStatus.InDeploy or WorkStatus.InWork => TaskQueueItemStatus.Processing,
        WorkStatus.Ok => TaskQueueItemStatus.Succeed,
        WorkStatus.Aborted => TaskQueueItemStatus.Canceled,
        _ => TaskQueueItemStatus.Failed,
    };
}
