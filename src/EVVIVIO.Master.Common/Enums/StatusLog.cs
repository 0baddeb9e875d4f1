namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// How much a work definition logs.
/// </summary>
public enum StatusLog
{
    NotLogging,
    LogAlways,
    ExtendedLogging,
}
