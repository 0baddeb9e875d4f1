using System.Globalization;

namespace EVVIVIO.Master.Common.Extensions;

/// <summary>
/// Helpers of the monitoring widgets.
/// </summary>
public static class MonitoringExtensions
{
    /// <summary>
    /// The share of <paramref name="value"/> in <paramref name="total"/> as a whole percent in
    /// invariant text ("25" for 3 of 12); "0" when the total is zero.
    /// </summary>
    public static string ToPercentOfValue(this int value, int total)
    {
        if (total == 0)
        {
            return "0";
        }
        var percent = Math.Round(value * 100d / total, MidpointRounding.AwayFromZero);
        return ((long)percent).ToString(CultureInfo.InvariantCulture);
    }
}
