namespace EVVIVIO.Master.Common.ViewModels.BlazorComponents;

/// <summary>
/// A period the monitoring page shows data for, and its length in hours. Text is the resource key of
/// its label.
/// </summary>
public record DatePeriod(DatePeriodEnum Period, int Hours)
{
    public string Text => Period.ToString();
}
