namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// How a work item was started.
/// </summary>
public enum StartType
{
    Manual,
    Api,
    LaunchFromApi,
    Calendar,
    Scheduled,
}
