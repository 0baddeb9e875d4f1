using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;

/// <summary>
/// The changed values of a stored work queue.
/// </summary>
public class WorkQueueModelEdit
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public WorkQueueType Type { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> RobotLicensesIds { get; set; } = [];
}
