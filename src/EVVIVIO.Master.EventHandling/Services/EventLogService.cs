/*
 * Reads and changes the stored log of events and of the handler runs each event caused.
 * GetByIdAsync loads one event with its type and handler runs and maps them to a response.
 * RetryAsync resets a failed event inside a transaction and then starts the event bus on pending
 * events without waiting. Create writes an already handled system event and blocks until it is
 * committed.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Master.Models.EventHandling.Response;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Text.Json.Serialization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// The received events with the runs of their handlers.
/// </summary>
public class EventLogService(IMasterDatabaseFactory databaseFactory, IEventBus? eventBus = null) : IEventLogService
{
    /// <summary>
    /// No user is passed, so the lookup is not narrowed to access groups; a missing id gives null.
    /// </summary>
    public async Task<EventLogDetailsResponse?> GetByIdAsync(long id)
    {
        var log = await databaseFactory.GetByIdAsync<EventLog>(id, q => q
            .Include(l => l.CustomEventType)
            .Include(l => l.HandlerLogs).ThenInclude(h => h.EventSubscription));
        // Handler runs are listed by StartedDate, and every run status other than Success is
        // reported as Error.
        return log == null ? null : new EventLogDetailsResponse
        {
            Id = log.Id, CustomEventTypeId = log.CustomEventTypeId, CustomEventTypeName = log.CustomEventType?.Name,
            SystemEventTypeName = log.SystemEventTypeName, EventData = log.EventData, Metadata = log.Metadata, Status = log.Status,
            CreatedOn = log.CreatedOn, ProcessedDate = log.ProcessedDate, Error = log.Error,
            RelatedEntityId = log.RelatedEntityId, RelatedEntityType = log.RelatedEntityType,
            HandlerLogs = log.HandlerLogs.OrderBy(h => h.StartedDate).Select(h => new EventHandlerLogResponse
            {
                Id = h.Id, EventSubscriptionId = h.EventSubscriptionId, EventSubscriptionName = h.EventSubscription.Name,
                HandlerType = h.EventSubscription.HandlerType,
                Status = h.Status == EventHandlerStatuses.Success ? HandlerExecutionStatus.Completed : HandlerExecutionStatus.Error,
                RetryCount = h.RetryCount, StartedDate = h.StartedDate, CompletedDate = h.CompletedDate, Result = h.Result,
                Error = h.Error, ExecutionTime = h.ExecutionTime,
            }).ToList(),
        };
    }

    /// <summary>
    /// Puts a failed event back to Pending (its error cleared) and counts a retry on each of its
    /// failed handler runs; the event bus then runs those handlers again.
    /// </summary>
    public async Task RetryAsync(long id)
    {
        // The status check and the reset share one transaction, so a throw before CommitAsync
        // leaves the stored log unchanged.
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            var log = await db.FindAsync<EventLog>(l => l.Id == id, q => q.Include(l => l.HandlerLogs))
                      ?? throw new ItemNotFoundException($"Event log {id} not found");
            // Only Failed events may be retried; a second call straight after a first one fails,
            // because the first has already set the status to Pending.
            if (log.Status != EventStatus.Failed)
            {
                throw new InvalidOperationException($"Event log {id} has not failed");
            }

            log.Status = EventStatus.Pending;
            log.Error = null;
            log.ProcessedDate = null;
            // Successful runs keep their count, and each retry adds one to every failed run, so
            // two retries take a count from 0 to 2.
            foreach (var handler in log.HandlerLogs.Where(h => h.Status == EventHandlerStatuses.Failed))
            {
                handler.RetryCount++;
            }

            await db.CommitAsync();
        });
        // Without a bus the event is only reset. With one, the run is started on the thread pool
        // and not awaited, so RetryAsync returns before the handlers finish and their errors don't
        // reach the caller.
        if (eventBus != null)
        {
            _ = Task.Run(() => eventBus.HandlePendingEventsAsync(CancellationToken.None));
        }
    }

    /// <summary>
    /// Records a system event (its entity as JSON, the message and caller side as metadata) as handled.
    /// </summary>
    public void Create(EventTypes eventType, object entity, CallerSide callerSide, string message) => databaseFactory.RunInTransactionAsync(async db =>
    {
        // Stored as Completed with CreatedOn and ProcessedDate both taken at write time. Cycles in
        // the entity graph are skipped instead of failing serialization, and the related id is
        // filled only for IEntity values. GetAwaiter().GetResult() makes Create block until the
        // commit.
        db.Insert(new EventLog
        {
            SystemEventTypeName = eventType.ToString(),
            EventData = JsonSerializer.Serialize(entity, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles }),
            Metadata = JsonSerializer.Serialize(new { CallerSide = callerSide.ToString(), Message = message }),
            Status = EventStatus.Completed,
            CreatedOn = DateTime.UtcNow,
            ProcessedDate = DateTime.UtcNow,
            RelatedEntityId = (entity as IEntity)?.Id,
            RelatedEntityType = entity.GetType().Name,
        });
        await db.CommitAsync();
    }).GetAwaiter().GetResult();
}
