namespace EVVIVIO.Master.EventHandling.Abstractions.Models;

/// <summary>
/// The model of an event log entry to write; no caller reads or sets a member yet.
/// </summary>
public record EventLogModelNew;
