/*
 * Entity for one log line of a work item: a time, a level and a message that defaults to an empty
 * string rather than null.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkItemLog : IEntity
{
    public long Id { get; set; }
    public long WorkItemId { get; set; }
    public WorkItem WorkItem { get; set; } = null!;
    public DateTime Time { get; set; }
    public LogLevel Level { get; set; }
    public string Message { get; set; } = string.Empty;
}
