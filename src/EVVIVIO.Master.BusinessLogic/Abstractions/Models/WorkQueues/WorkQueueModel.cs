using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;

/// <summary>
/// A stored work queue with the ids of the robot licences it uses.
/// </summary>
public class WorkQueueModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public WorkQueueType Type { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> RobotLicensesIds { get; set; } = [];
}
