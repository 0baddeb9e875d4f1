/*
 * One row of the event type list. It carries a subset of the detail fields and omits the schema,
 * the access group id and the creator and modifier names.
 */
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Models.EventHandling.Response;

public sealed class EventTypeListResponseItem
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public EventCategory Category { get; set; }
    public bool IsActive { get; set; }
    public string? AccessGroupName { get; set; }
    public int ActiveSubscriptionsCount { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
}
