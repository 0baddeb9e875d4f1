using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// A work item of a work queue as the V1 API shows it.
/// </summary>
public class TaskQueueItemModelApiProjection
{
    public long? TaskQueueItemId { get; set; }

    /// <summary>
    /// The id of the work definition.
    /// </summary>
    public long? TaskId { get; set; }

    /// <summary>
    /// The name of the work definition.
    /// </summary>
    public string? TaskName { get; set; }

    public TaskQueueItemStatus TaskQueueItemStatus { get; set; }

    public DateTime EntryTime { get; set; }

    public DateTime LastStartTime { get; set; }

    public long? AgentId { get; set; }

    public string? AgentName { get; set; }

    /// <summary>
    /// The id of the run, once the work item has run.
    /// </summary>
    public long? TaskHistoryId { get; set; }

    public DateTime FinishTime { get; set; }

    public string? Comment { get; set; }
}
