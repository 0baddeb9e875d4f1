using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;

namespace EVVIVIO.Master.EventHandling.Abstractions.Services;

public interface IEventSubscriptionService
{
    /// <summary>
    /// The subscription; throws when there is none.
    /// </summary>
    Task<EventSubscriptionModelEdit> GetByIdAsync(long id, CancellationToken cancellationToken = default);

    Task<EventSubscriptionModelEdit> CreateAsync(EventSubscriptionModelNew model, CancellationToken cancellationToken = default);

    Task<EventSubscriptionModelEdit> UpdateAsync(EventSubscriptionModelEdit model, CancellationToken cancellationToken = default);

    Task DeleteAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// The subscriptions (id to name) whose handler uses the entity with the given id and that
    /// listen to the given message.
    /// </summary>
    Task<Dictionary<long, string>> ListSubscriptionsByUsedEntityIdAsync(long entityId, string messageName, EventHandlerTypes? handlerType = null);
}
