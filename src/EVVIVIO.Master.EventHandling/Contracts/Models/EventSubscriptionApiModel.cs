namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// An event subscription as the API and the subscription forms carry it.
/// </summary>
public abstract record EventSubscriptionApiModel
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }

    public ObservableEntityTypes ObservableEntityType { get; set; }

    /// <summary>
    /// Id of the observed entity, as text that parses as a long.
    /// </summary>
    public string? ObservableEntityId { get; set; }

    /// <summary>
    /// The status code (of the observed entity type's status enum) that fires the subscription.
    /// </summary>
    public int? ObservableEntityStatus { get; set; }

    public EventHandlerActionTypes HandlerType { get; set; }

    /// <summary>
    /// Id of the entity the handler starts, as text that parses as a long.
    /// </summary>
    public string? ActionEntityId { get; set; }

    public List<EventActionParameterModel> ActionParameters { get; set; } = [];
}
