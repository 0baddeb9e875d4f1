namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// An event subscription to create.
/// </summary>
public sealed record EventSubscriptionCreateRequest : EventSubscriptionApiModel;
