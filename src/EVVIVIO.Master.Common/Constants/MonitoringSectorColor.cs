/*
 * Exposes four predefined System.Drawing colours, each field equal to the colour of the same name.
 */
using System.Drawing;

namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Colours of the monitoring widgets.
/// </summary>
public static class MonitoringSectorColor
{
    public static readonly Color Gray = Color.Gray;
    public static readonly Color Green = Color.Green;
    public static readonly Color Orchid = Color.Orchid;
    public static readonly Color Violet = Color.Violet;
}
