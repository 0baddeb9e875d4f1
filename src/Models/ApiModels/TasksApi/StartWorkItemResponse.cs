using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.ApiModels.TasksApi;

/// <summary>
/// Result of starting a work item. The work queue id is null for a work definition without a queue; the item id may be null.
/// </summary>
public record StartWorkItemResponse(WorkItemStartStatus Status, string Message, long? WorkQueueId, long? WorkQueueItemId = null);
