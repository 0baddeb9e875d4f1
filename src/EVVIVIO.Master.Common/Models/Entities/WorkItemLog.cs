using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkItemLog : IEntity
{
    public long Id { get; set; }
    public long WorkItemId { get; set; }
    public WorkItem WorkItem { get; set; } = null!;
}
