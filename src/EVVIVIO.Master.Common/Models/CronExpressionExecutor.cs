using System.Globalization;
using Cronos;

namespace EVVIVIO.Master.Common.Models;

/// <summary>
/// Describes a cron expression for the schedule definition screens by its next run times.
/// </summary>
public static class CronExpressionExecutor
{
    private const int RunTimesShown = 5;

    /// <summary>
    /// The next run times of the cron (server time zone) as text in the culture of the locale,
    /// separated by "; "; for an expression that does not parse, the parser's message.
    /// </summary>
    public static string GetReadableDescriptionOfCRON(string cron, string locale)
    {
        CronExpression expression;
        try
        {
            expression = CronExpression.Parse(string.Join(' ', (cron ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)));
        }
        catch (CronFormatException ex)
        {
            return ex.Message;
        }

        CultureInfo culture;
        try
        {
            culture = string.IsNullOrWhiteSpace(locale) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(locale);
        }
        catch (CultureNotFoundException)
        {
            culture = CultureInfo.CurrentCulture;
        }

        var runTimes = expression.GetOccurrences(DateTime.UtcNow, DateTime.UtcNow.AddYears(5), TimeZoneInfo.Local)
            .Take(RunTimesShown)
            .Select(time => TimeZoneInfo.ConvertTimeFromUtc(time, TimeZoneInfo.Local).ToString("g", culture));
        return string.Join("; ", runTimes);
    }
}
