using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Core.Data.Models;

/// <summary>
/// One received event (custom or system) and the state of its handling.
/// </summary>
public class EventLog : IEntity
{
    public long Id { get; set; }
    public long? CustomEventTypeId { get; set; }
    public CustomEventType? CustomEventType { get; set; }

    /// <summary>
    /// The internal message name of a system event; null for a custom event.
    /// </summary>
    public string? SystemEventTypeName { get; set; }

    public string EventData { get; set; } = string.Empty;
    public string? Metadata { get; set; }
    public EventStatus Status { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ProcessedDate { get; set; }
    public string? Error { get; set; }
    public long? RelatedEntityId { get; set; }
    public string? RelatedEntityType { get; set; }
    public ICollection<EventHandlerLog> HandlerLogs { get; set; } = new List<EventHandlerLog>();
}
