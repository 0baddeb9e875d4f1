namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// State of one handler run for an event.
/// </summary>
public enum HandlerExecutionStatus
{
    Pending,
    Running,
    Completed,
    Error,
    Timeout,
}
