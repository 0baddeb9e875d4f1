namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// How a schedule definition fires.
/// </summary>
public enum ScheduleMode
{
    Cron,
    Calendar,
    CronTable,
}
