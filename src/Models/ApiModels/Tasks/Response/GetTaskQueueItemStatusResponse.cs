/*
 * Reports one task queue item's status, when it was created, and a processed time that may be
 * absent.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.ApiModels.Tasks.Response;

public record GetTaskQueueItemStatusResponse
{
    public int Id { get; init; }

    public int TaskQueueId { get; init; }

    public int TaskId { get; init; }

    public DateTime Created { get; init; }

    public DateTime? Processed { get; init; }

    public TaskQueueItemStatus Status { get; init; }
}
