namespace EVVIVIO.Master.EventHandling.Abstractions.Models;

/// <summary>
/// The model of a handler's log entry of an event to write; no caller reads or sets a member yet.
/// </summary>
public record EventHandlerLogModelNew;
