// Stand-in for DevExpress Blazor: what DxChart and DxPieChart share: the data, the size, the
// parts that register with the chart, the colours of the points and the hovered point.

using System.Drawing;
using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

/// <summary>
/// Builds chart points from every registered series over Data. CustomizeSeriesPoint can set each
/// point's colour, and otherwise a fixed six-colour palette is used by point index. It also tracks
/// the hovered point to choose its tooltip.
/// </summary>
public abstract class ChartBase<T> : ComponentBase
{
    private static readonly Color[] Palette = [Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod];

    [Parameter] public IEnumerable<T> Data { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public Action<ChartSeriesPointCustomizationSettings> CustomizeSeriesPoint { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal ChartRegistry Registry { get; }

    private protected ChartPointView Hovered { get; private set; }

    protected ChartBase() => Registry = new ChartRegistry(StateHasChanged);

    private protected string Size => $"width:{Width};height:{Height}";

    private protected static string F(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    private protected static double ValueOf(ChartPointView point) => Math.Max(Convert.ToDouble(point.Point.Value, CultureInfo.InvariantCulture), 0);

    private protected List<ChartPointView> Points()
    {
        var points = new List<ChartPointView>();
        foreach (var series in Registry.Series)
        {
            foreach (var point in series.Points(Data ?? []))
            {
                var settings = new ChartSeriesPointCustomizationSettings(point);
                CustomizeSeriesPoint?.Invoke(settings);
                var color = settings.PointAppearance.Color.IsEmpty ? Palette[points.Count % Palette.Length] : settings.PointAppearance.Color;
                points.Add(new ChartPointView(series, point, ColorTranslator.ToHtml(color)));
            }
        }
        return points;
    }

    private protected DxChartTooltip HoveredTooltip => Hovered == null ? null : Hovered.Series.Parts.Tooltip ?? Registry.Tooltip;

    private protected void Hover(ChartPointView point) => Hovered = point;
}
