namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Which schedule definitions to list.
/// </summary>
public enum ScheduleTypeMode
{
    All,
    Calendar,
}
