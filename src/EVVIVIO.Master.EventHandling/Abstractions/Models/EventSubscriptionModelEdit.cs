using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Abstractions.Models;

/// <summary>
/// A stored event subscription as it is shown and edited.
/// </summary>
public class EventSubscriptionModelEdit
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// Name of the internal event message the subscription listens to.
    /// </summary>
    public string InternalEventMessageName { get; set; } = string.Empty;

    public EventHandlerTypes HandlerType { get; set; }

    /// <summary>
    /// Id of the observed entity, as text that parses as a long.
    /// </summary>
    public string? ObservableEntityId { get; set; }

    /// <summary>
    /// The status code that fires the subscription.
    /// </summary>
    public int? ObservableEntityStatus { get; set; }

    /// <summary>
    /// Id of the entity the handler starts, as text that parses as a long.
    /// </summary>
    public string? ActionEntityId { get; set; }

    /// <summary>
    /// Settings of the handler, by name.
    /// </summary>
    public Dictionary<string, object> HandlerConfiguration { get; set; } = new();

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }

    public string? AccessGroupName { get; set; }

    public string? EventFilter { get; set; }

    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Login of the author.
    /// </summary>
    public string CreatedBy { get; set; } = string.Empty;

    public DateTime? ModifiedOn { get; set; }
}
