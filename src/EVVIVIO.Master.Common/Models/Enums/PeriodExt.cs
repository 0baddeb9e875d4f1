namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Periods a table can be limited to.
/// </summary>
public enum PeriodExt
{
    Month,
}
