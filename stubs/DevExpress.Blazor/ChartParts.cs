// Stand-in for DevExpress Blazor: how the parts of a chart (series, legend, tooltip, axes) reach
// the chart that draws them. The parts render nothing themselves; each tells the chart it is there.

using System.Collections;

namespace DevExpress.Blazor;

internal sealed class ChartRegistry(Action changed)
{
    public List<IChartSeries> Series { get; } = [];
    public DxChartLegend Legend { get; set; }
    public DxChartTooltip Tooltip { get; set; }
    public ChartAxisParts ArgumentAxis { get; set; }
    public ChartAxisParts ValueAxis { get; set; }

    public void Changed() => changed();
}

internal interface IChartSeries
{
    string Name { get; }
    ChartSeriesParts Parts { get; }
    IEnumerable<ChartSeriesPoint> Points(IEnumerable data);
}

internal sealed class ChartSeriesParts
{
    public DxChartLegend Legend { get; set; }
    public DxChartSeriesLegendItem LegendItem { get; set; }
    public DxChartTooltip Tooltip { get; set; }
    public DxChartSeriesLabel Label { get; set; }
}

internal sealed class ChartAxisParts
{
    public bool Visible { get; set; } = true;
    public DxChartAxisGridLines GridLines { get; set; }
    public DxChartAxisLabel Label { get; set; }
    public DxChartAxisTick Tick { get; set; }
}

/// <summary>A point as drawn: its series and its colour.</summary>
internal sealed record ChartPointView(IChartSeries Series, ChartSeriesPoint Point, string Color);
