/*
 * Full details of one event type, including its data schema, category, active state, access group
 * and audit fields, with a count of its active subscriptions. The creation fields are required
 * values, while the modification fields and the access group are nullable.
 */
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Models.EventHandling.Response;

public sealed class EventTypeDetailsResponse
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string DataSchema { get; set; } = string.Empty;
    public EventCategory Category { get; set; }
    public bool IsActive { get; set; }
    public long? AccessGroupId { get; set; }
    public string? AccessGroupName { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public int ActiveSubscriptionsCount { get; set; }
}
