namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// Cached event subscriptions. Only registered so far; its members come with the services that
/// use it.
/// </summary>
public class EventSubscriptionCache
{
}
