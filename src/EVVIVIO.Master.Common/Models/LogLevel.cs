namespace EVVIVIO.Master.Common.Models;

/// <summary>
/// Level of a work item log line.
/// No caller names a member yet.
/// </summary>
public enum LogLevel
{
}
