/*
 * Routes in-process state messages to stored subscriptions and records each handling in the event
 * log. The constructor attaches to the three message streams, and OnMessage matches each message
 * against the map that RefreshInternalSubscriptionsAsync last built; until the first refresh that
 * map is empty and nothing matches. A match is stored as a Pending EventLog carrying the matched
 * subscription ids, then HandleAsync claims it by setting it to Processing, runs each remaining
 * handler through RunHandlerAsync, and stores the final status. HandlePendingEventsAsync drives
 * stored Pending events through the same HandleAsync, and _handling keeps one event id from being
 * handled twice at once in this process.
 */
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Text.Json;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// In-process event bus: keeps the active subscriptions to internal messages, grouped by message
/// name, and listens to the state messages of work items, workflow runs and data queue items. A
/// message that active subscriptions match (by the observed entity and its status) is written to
/// the event log as Pending and handled: each subscription's handler runs once and writes its
/// handler log; the event ends Completed, or Failed when a handler failed. Pending events
/// (retries) are handled the same way, running again only the handlers that did not succeed.
/// </summary>
public sealed class EventBus : IEventBus, IDisposable
{
    private readonly IMasterDatabaseFactory _database;
    private readonly ILogger<EventBus> _logger;
    /// <summary>
    /// Gives each handler run its own scope, because EventHandlerRunner is registered scoped while
    /// the bus is a singleton.
    /// </summary>
    private readonly IServiceScopeFactory? _scopeFactory;
    /// <summary>
    /// The three stream subscriptions combined, so Dispose detaches them all; a stream not supplied
    /// contributes Disposable.Empty.
    /// </summary>
    private readonly IDisposable _listening;
    /// <summary>
    /// Used as a concurrent set of event ids being handled right now; HandleAsync claims an id with
    /// TryAdd and releases it in its finally block, and the bool value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<long, bool> _handling = new();

    /// <summary>
    /// Replaced as a whole by each refresh, so readers on publisher threads see either the old map
    /// or the new one, never a half-built one.
    /// </summary>
    private volatile IReadOnlyDictionary<string, IReadOnlyList<EventSubscription>> _subscriptions =
        new Dictionary<string, IReadOnlyList<EventSubscription>>();

    public EventBus(IMasterDatabaseFactory database, ILogger<EventBus> logger, IServiceScopeFactory? scopeFactory = null,
        InternalEventObservable<WorkStateChangedMessage>? work = null,
        InternalEventObservable<WorkflowStateChangedMessage>? workflows = null,
        InternalEventObservable<DataQueueStateChangedMessage>? dataQueues = null)
    {
        _database = database;
        _logger = logger;
        _scopeFactory = scopeFactory;
        // Each lambda maps its message to the observed id, the status code, and the related id and
        // type for the log. For example, a WorkStateChangedMessage with WorkItemId 42,
        // WorkDefinitionId 7 matches subscriptions with ObservableEntityId 7 and the same status
        // code and is logged as RelatedEntityId 42, "WorkItem". For workflow runs the related id
        // is the schema id, since the run id is a Guid.
        _listening = new CompositeDisposable(
            work?.Subscribe(m => OnMessage(m, m.WorkDefinitionId, (int)m.Status, m.WorkItemId, "WorkItem")) ?? Disposable.Empty,
            workflows?.Subscribe(m => OnMessage(m, m.WorkflowSchemaId, (int)m.Status, m.WorkflowSchemaId, "WorkflowSchema")) ?? Disposable.Empty,
            dataQueues?.Subscribe(m => OnMessage(m, m.DataQueueId, (int)m.Status, m.DataQueueItemId, "DataQueueItem")) ?? Disposable.Empty);
    }

    /// <summary>
    /// The active subscriptions listening to the message, as of the last refresh.
    /// </summary>
    internal IReadOnlyList<EventSubscription> SubscriptionsOf(string messageName)
        => _subscriptions.TryGetValue(messageName, out var list) ? list : [];

    public async Task RefreshInternalSubscriptionsAsync(CancellationToken cancellationToken)
    {
        // Subscriptions with an empty message name are excluded from the internal map.
        var active = await _database.QueryAsync<EventSubscription>(
            q => q.Where(s => s.IsActive && s.InternalEventMessageName != "").ToListAsync(cancellationToken),
            cancellationToken: cancellationToken);
        _subscriptions = active
            .GroupBy(s => s.InternalEventMessageName)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<EventSubscription>)g.ToList());
        _logger.LogInformation("Event bus: {Count} active subscriptions to internal messages", active.Count);
    }

    public async Task HandlePendingEventsAsync(CancellationToken cancellationToken)
    {
        // Only ids are read here; HandleAsync reloads each event and checks that it is still
        // Pending inside its own transaction.
        var pending = await _database.QueryAsync<EventLog, List<long>>(q => q
            .Where(l => l.Status == EventStatus.Pending)
            .OrderBy(l => l.Id)
            .Select(l => l.Id)
            .ToListAsync(cancellationToken), cancellationToken: cancellationToken);
        foreach (var id in pending)
        {
            try
            {
                await HandleAsync(id, cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // A failing event is logged and the loop goes on with the next one; cancellation
                // is not caught and stops the loop.
                _logger.LogError(e, "Event bus: event {EventLogId} could not be handled", id);
            }
        }
    }

    /// <summary>
    /// Called by the publisher: finds the matching subscriptions and hands the event over to the
    /// thread pool, so that the publisher does not wait for the handlers.
    /// </summary>
    private void OnMessage(object message, long observedEntityId, int status, long relatedEntityId, string relatedEntityType)
    {
        // The runtime type name is the lookup key, so it must equal the stored
        // InternalEventMessageName exactly.
        var name = message.GetType().Name;
        // Both values must be equal, so a subscription whose observed id or status is null never
        // matches.
        var matching = SubscriptionsOf(name)
            .Where(s => s.ObservableEntityId == observedEntityId && s.ObservableEntityStatus == status)
            .Select(s => s.Id)
            .ToList();
        // Nothing is written to the event log for a message no subscription matches.
        if (matching.Count == 0)
        {
            return;
        }

        // Nobody awaits this task, so every exception is caught and logged inside it; the
        // publisher returns at once.
        _ = Task.Run(async () =>
        {
            try
            {
                // The metadata snapshots the matched ids, so a later refresh or deactivation does
                // not change which handlers this event runs, retries included.
                var log = new EventLog
                {
                    SystemEventTypeName = name,
                    EventData = JsonSerializer.Serialize(message, message.GetType()),
                    Metadata = JsonSerializer.Serialize(new EventMetadata(matching)),
                    Status = EventStatus.Pending,
                    CreatedOn = DateTime.UtcNow,
                    RelatedEntityId = relatedEntityId,
                    RelatedEntityType = relatedEntityType,
                };
                // The insert is committed before handling, so the event stays stored as Pending if
                // handling stops, and HandlePendingEventsAsync can pick it up.
                await _database.RunInTransactionAsync(async db =>
                {
                    db.Insert(log);
                    await db.CommitAsync();
                });
                await HandleAsync(log.Id, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Event bus: the {Message} event could not be handled", name);
            }
        });
    }

    /// <summary>
    /// Runs the handlers of a Pending event that have not succeeded yet and stores the outcome.
    /// </summary>
    private async Task HandleAsync(long id, CancellationToken cancellationToken)
    {
        // Another thread already handling this id means there is nothing to do here.
        if (!_handling.TryAdd(id, true))
        {
            return;
        }

        try
        {
            EventLog? log = null;
            await _database.RunInTransactionAsync(async db =>
            {
                // Only a Pending event is loaded; any other status yields null and the event is
                // skipped. Handler logs are included to find earlier successes.
                log = await db.FindAsync<EventLog>(l => l.Id == id && l.Status == EventStatus.Pending, q => q.Include(l => l.HandlerLogs),
                    cancellationToken);
                if (log != null)
                {
                    // Processing marks the event as claimed in the database, so
                    // HandlePendingEventsAsync no longer selects it.
                    log.Status = EventStatus.Processing;
                    await db.CommitAsync(cancellationToken);
                }
            }, cancellationToken);
            if (log == null)
            {
                return;
            }

            var succeeded = log.HandlerLogs.Where(h => h.Status == EventHandlerStatuses.Success).Select(h => h.EventSubscriptionId).ToHashSet();
            // Ids from the metadata and from earlier handler logs, each once, minus those that
            // succeeded. For example, metadata [3, 5] with handler 3 succeeded and handler 5
            // failed runs only 5.
            var subscriptionIds = SubscriptionIdsOf(log.Metadata)
                .Concat(log.HandlerLogs.Select(h => h.EventSubscriptionId))
                .Distinct()
                .Where(s => !succeeded.Contains(s));
            var errors = new List<string>();
            // Handlers run one after another, and a failing handler does not stop the rest.
            foreach (var subscriptionId in subscriptionIds)
            {
                var error = await RunHandlerAsync(log, subscriptionId, cancellationToken);
                if (error != null)
                {
                    errors.Add(error);
                }
            }

            await _database.RunInTransactionAsync(async db =>
            {
                // Loaded by id alone, because the event is now Processing.
                var stored = await db.FindAsync<EventLog>(l => l.Id == id, cancellationToken: cancellationToken);
                // Any handler error makes the event Failed. HandlePendingEventsAsync selects only
                // Pending events, so a Failed event is not picked up again while it stays Failed.
                stored!.Status = errors.Count == 0 ? EventStatus.Completed : EventStatus.Failed;
                stored.Error = errors.Count == 0 ? null : string.Join(Environment.NewLine, errors);
                stored.ProcessedDate = DateTime.UtcNow;
                await db.CommitAsync(cancellationToken);
            }, cancellationToken);
        }
        finally
        {
            // Releases the claim on every path, exceptions included.
            _handling.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Runs one subscription's handler for the event and writes its handler log (a retry updates
    /// the log of the earlier run); the error, when it failed.
    /// </summary>
    private async Task<string?> RunHandlerAsync(EventLog log, long subscriptionId, CancellationToken cancellationToken)
    {
        var subscription = await _database.GetByIdAsync<EventSubscription>(subscriptionId, cancellationToken: cancellationToken);
        if (subscription == null)
        {
            // A subscription that no longer exists counts as a failed handler, and no handler log
            // is written for it.
            return $"Event subscription {subscriptionId} not found";
        }

        var started = DateTime.UtcNow;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        string? result = null;
        string? error = null;
        try
        {
            // The scope is disposed after each run, so scoped services are not shared between
            // handlers.
            using var scope = _scopeFactory!.CreateScope();
            result = await scope.ServiceProvider.GetRequiredService<EventHandlerRunner>().RunAsync(subscription, log, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Event bus: the handler of subscription {SubscriptionId} failed on event {EventLogId}", subscriptionId, log.Id);
            error = $"{subscription.Name}: {e.Message}";
        }

        await _database.RunInTransactionAsync(async db =>
        {
            // There is one handler log per event and subscription; a retry overwrites it instead
            // of adding another.
            var handlerLog = await db.FindAsync<EventHandlerLog>(h => h.EventLogId == log.Id && h.EventSubscriptionId == subscriptionId,
                cancellationToken: cancellationToken);
            if (handlerLog == null)
            {
                handlerLog = new EventHandlerLog { EventLogId = log.Id, EventSubscriptionId = subscriptionId };
                db.Insert(handlerLog);
            }

            handlerLog.Status = error == null ? EventHandlerStatuses.Success : EventHandlerStatuses.Failed;
            handlerLog.StartedDate = started;
            handlerLog.CompletedDate = DateTime.UtcNow;
            // Elapsed is read here, so it also covers the handler log lookup.
            handlerLog.ExecutionTime = watch.Elapsed;
            handlerLog.Result = result;
            handlerLog.Error = error;
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        return error;
    }

    private static IEnumerable<long> SubscriptionIdsOf(string? metadata)
    {
        try
        {
            // Empty or unreadable metadata gives no ids, so only subscriptions with earlier
            // handler logs are run.
            return string.IsNullOrEmpty(metadata) ? [] : JsonSerializer.Deserialize<EventMetadata>(metadata)?.EventSubscriptionIds ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Stops new messages arriving; handling already started on the thread pool goes on.
    /// </summary>
    public void Dispose() => _listening.Dispose();

    /// <summary>
    /// The metadata of a system event: the subscriptions that matched it when it came.
    /// </summary>
    private sealed record EventMetadata(List<long> EventSubscriptionIds);
}
