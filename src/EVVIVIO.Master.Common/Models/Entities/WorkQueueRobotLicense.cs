/*
 * Join row pairing one work queue with one robot license, keyed by both ids.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkQueueRobotLicense
{
    public long WorkQueueId { get; set; }
    public WorkQueue WorkQueue { get; set; } = null!;
    public long RobotLicenseId { get; set; }
    public RobotLicense RobotLicense { get; set; } = null!;
}
