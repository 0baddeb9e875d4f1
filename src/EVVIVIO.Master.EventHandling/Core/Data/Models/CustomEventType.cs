/*
 * Stores an event type as an entity that may belong to an access group and owns the subscriptions
 * to it. CustomEventTypeService creates, updates and deletes these rows.
 */
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Core.Data.Models;

/// <summary>
/// A kind of event that outside callers emit.
/// </summary>
public class CustomEventType : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    /// <summary>
    /// DisplayName and CreatedBy default to empty strings rather than null.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public EventCategory Category { get; set; }

    /// <summary>
    /// JSON schema of the event's data.
    /// </summary>
    public string DataSchema { get; set; } = "{}";

    public bool IsActive { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    /// <summary>
    /// Starts as an empty list, so code can add subscriptions to a new type without a null check.
    /// </summary>
    public ICollection<EventSubscription> Subscriptions { get; set; } = new List<EventSubscription>();
}
