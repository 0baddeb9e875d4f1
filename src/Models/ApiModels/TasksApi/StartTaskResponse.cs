/*
 * Result of starting a task; the queue item id defaults to null.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.ApiModels.TasksApi;

public record StartTaskResponse(WorkItemStartStatus Status, string Message, int? TaskQueueId, int? TaskQueueItemId = null);
