namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a workflow run as the console shows it.
/// </summary>
public enum ProcessStatus
{
    Created,
    Running,
    Paused,
    Completed,
    Faulted,
    Fatal,
}
