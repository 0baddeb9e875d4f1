// Stand-in for DevExpress Blazor: the context of a chart tooltip's template.

namespace DevExpress.Blazor;

public class ChartTooltipData(ChartSeriesPoint point)
{
    public ChartSeriesPoint Point { get; } = point;
}
