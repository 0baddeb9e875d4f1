// Stand-in for DevExpress Blazor: how a chart point is drawn.

using System.Drawing;

namespace DevExpress.Blazor;

public class ChartSeriesPointAppearance
{
    /// <summary>The point's colour; empty for the chart's own palette.</summary>
    public Color Color { get; set; }
}
