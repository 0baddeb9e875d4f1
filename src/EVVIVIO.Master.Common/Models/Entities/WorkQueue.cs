/*
 * Entity for a typed work queue with creation and change times, an optional access group, and the
 * robot licenses linked through WorkQueueRobotLicense rows.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkQueue : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public WorkQueueType Type { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public ICollection<WorkQueueRobotLicense> WorkQueueRobotLicenses { get; set; } = new List<WorkQueueRobotLicense>();
}
