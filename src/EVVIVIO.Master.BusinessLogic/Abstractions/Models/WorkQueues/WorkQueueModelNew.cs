/*
 * Input for creating a work queue: a required name, an optional description, an optional access
 * group, the queue type, and robot license ids, which default to an empty list.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;

/// <summary>
/// A work queue to create.
/// </summary>
public class WorkQueueModelNew
{
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public WorkQueueType Type { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> RobotLicensesIds { get; set; } = [];
}
