namespace EVVIVIO.Master.Common.ViewModels.BlazorComponents;

/// <summary>
/// Periods the monitoring page can show.
/// </summary>
public enum DatePeriodEnum
{
    CURRENT_DAY,
}
