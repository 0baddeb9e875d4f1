using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// In-process event bus: keeps the active subscriptions to internal messages, grouped by message
/// name, for the publishers of those messages.
/// </summary>
public sealed class EventBus(IMasterDatabaseFactory database, ILogger<EventBus> logger) : IEventBus
{
    private volatile IReadOnlyDictionary<string, IReadOnlyList<EventSubscription>> _subscriptions =
        new Dictionary<string, IReadOnlyList<EventSubscription>>();

    /// <summary>
    /// The active subscriptions listening to the message, as of the last refresh.
    /// </summary>
    internal IReadOnlyList<EventSubscription> SubscriptionsOf(string messageName)
        => _subscriptions.TryGetValue(messageName, out var list) ? list : [];

    public async Task RefreshInternalSubscriptionsAsync(CancellationToken cancellationToken)
    {
        var active = await database.QueryAsync<EventSubscription>(
            q => q.Where(s => s.IsActive && s.InternalEventMessageName != "").ToListAsync(cancellationToken),
            cancellationToken: cancellationToken);
        _subscriptions = active
            .GroupBy(s => s.InternalEventMessageName)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<EventSubscription>)g.ToList());
        logger.LogInformation("Event bus: {Count} active subscriptions to internal messages", active.Count);
    }
}
