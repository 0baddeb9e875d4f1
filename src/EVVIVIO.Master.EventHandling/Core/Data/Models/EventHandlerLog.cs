/*
 * Records one run of a handler, linking an event log entry to the subscription that handled it,
 * with the run's status, retry count, timing, result and error.
 */
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Core.Data.Models;

/// <summary>
/// One run of a subscription's handler for a logged event.
/// </summary>
public class EventHandlerLog : IEntity
{
    public long Id { get; set; }
    public long EventLogId { get; set; }
    public EventLog EventLog { get; set; } = null!;
    public long EventSubscriptionId { get; set; }
    public EventSubscription EventSubscription { get; set; } = null!;
    public EventHandlerStatuses Status { get; set; }
    public int RetryCount { get; set; }
    public DateTime StartedDate { get; set; }
    /// <summary>
    /// CompletedDate and ExecutionTime are nullable, unlike StartedDate.
    /// </summary>
    public DateTime? CompletedDate { get; set; }
    public string? Result { get; set; }
    public string? Error { get; set; }
    public TimeSpan? ExecutionTime { get; set; }
}
