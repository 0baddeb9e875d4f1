namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Where an event-log entry was raised.
/// </summary>
public enum CallerSide
{
    ServerSide,
}
