// Stand-in for DevExpress Blazor: what a chart's CustomizeSeriesPoint callback gets for each point.

namespace DevExpress.Blazor;

public class ChartSeriesPointCustomizationSettings(ChartSeriesPoint point)
{
    public ChartSeriesPoint Point { get; } = point;

    public ChartSeriesPointAppearance PointAppearance { get; } = new();
}
