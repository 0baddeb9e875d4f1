namespace EVVIVIO.Master.Common.Models;

/// <summary>
/// Level of a work item log line.
/// </summary>
public enum LogLevel
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical,
}
