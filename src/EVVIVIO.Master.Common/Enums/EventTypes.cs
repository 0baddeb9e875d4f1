namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Events written to the event log.
/// </summary>
public enum EventTypes
{
    ProjectVersionDeleted,
}
