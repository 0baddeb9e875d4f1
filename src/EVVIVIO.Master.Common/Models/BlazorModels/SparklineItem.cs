namespace EVVIVIO.Master.Common.Models.BlazorModels;

/// <summary>
/// One point of a sparkline chart.
/// </summary>
public class SparklineItem
{
    public string Argument { get; set; } = string.Empty;

    public int Value { get; set; }
}
