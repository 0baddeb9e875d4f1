// Stand-in for DevExpress Blazor: one point of a chart series.

namespace DevExpress.Blazor;

public class ChartSeriesPoint(object argument, object value, IEnumerable<object> dataItems)
{
    public object Argument { get; } = argument;

    public object Value { get; } = value;

    /// <summary>The data items that the point stands for (several where a summary joins them).</summary>
    public IEnumerable<object> DataItems { get; } = dataItems;
}
