namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// A stored event subscription with its changes.
/// </summary>
public sealed record EventSubscriptionUpdateRequest : EventSubscriptionApiModel
{
    public long Id { get; set; }
}
