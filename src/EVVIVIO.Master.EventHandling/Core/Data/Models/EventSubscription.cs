using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Core.Data.Models;

/// <summary>
/// What to do (the handler) when an event of a kind (an internal message or a custom event type) comes.
/// </summary>
public class EventSubscription : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }

    /// <summary>
    /// The internal message the subscription listens to (such as "WorkStateChangedMessage").
    /// </summary>
    public string InternalEventMessageName { get; set; } = string.Empty;

    public long? CustomEventTypeId { get; set; }
    public CustomEventType? CustomEventType { get; set; }
    public EventHandlerTypes HandlerType { get; set; }

    /// <summary>
    /// The observed entity (a work definition, a workflow schema or a data queue, by the message).
    /// </summary>
    public long? ObservableEntityId { get; set; }

    /// <summary>
    /// The status code (of the observed entity's status enum) that fires the subscription.
    /// </summary>
    public int? ObservableEntityStatus { get; set; }

    /// <summary>
    /// The entity the handler starts (a work definition or a workflow schema).
    /// </summary>
    public long? ActionEntityId { get; set; }

    /// <summary>
    /// The handler's settings as JSON.
    /// </summary>
    public string HandlerConfiguration { get; set; } = string.Empty;

    public bool IsActive { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }

    /// <summary>
    /// The user who created the subscription.
    /// </summary>
    public string? Author { get; set; }

    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
}
