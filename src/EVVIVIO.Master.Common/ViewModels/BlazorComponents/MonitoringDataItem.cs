using System.Drawing;

namespace EVVIVIO.Master.Common.ViewModels.BlazorComponents;

/// <summary>
/// One sector or bar of a monitoring chart: its label, value and colour, and the page it links to.
/// </summary>
public class MonitoringDataItem
{
    public string Label { get; set; }

    public int Value { get; set; }

    public Color Color { get; set; }

    public string Link { get; set; }
}
