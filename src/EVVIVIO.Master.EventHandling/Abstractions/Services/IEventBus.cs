namespace EVVIVIO.Master.EventHandling.Abstractions.Services;

/// <summary>
/// Delivers internal events to the event subscriptions listening to them.
/// </summary>
public interface IEventBus
{
    /// <summary>
    /// Reloads the active subscriptions to internal events.
    /// </summary>
    Task RefreshInternalSubscriptionsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Handles the Pending events (retried, or left by a stop): runs their handlers that have not
    /// succeeded yet.
    /// </summary>
    Task HandlePendingEventsAsync(CancellationToken cancellationToken);
}
