namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Periods the data queue statistics can be limited to, named by the "period-list" quick filter.
/// </summary>
public enum Period
{
    AllTime,
    Day,
}
