// Stand-in for the Cron2Quartz package (not served): converts a unix cron
// (minute hour day-of-month month day-of-week) to Quartz (second minute hour day-of-month month day-of-week).
using System.Globalization;

namespace Cron2Quartz.Net;

public static class CronConverter
{
    /// <summary>
    /// "30 9 * * 1-5" becomes "0 30 9 ? * 2-6". Quartz counts week days from 1 (Sunday) where unix
    /// counts from 0 (Sunday, also 7), and one of the two day fields must be "?". A six- or
    /// seven-field expression is taken as Quartz already and returned as it is.
    /// </summary>
    public static string ToQuartz(string cron)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(cron);
        var fields = cron.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (fields.Length is 6 or 7)
        {
            return string.Join(' ', fields);
        }

        if (fields.Length != 5)
        {
            throw new FormatException($"'{cron}' is not a five-field cron expression.");
        }

        var (minute, hour, dayOfMonth, month, dayOfWeek) = (fields[0], fields[1], fields[2], fields[3], fields[4]);
        if (dayOfWeek == "*")
        {
            dayOfWeek = "?";
        }
        else if (dayOfMonth == "*")
        {
            dayOfMonth = "?";
            dayOfWeek = ConvertDaysOfWeek(dayOfWeek);
        }
        else
        {
            throw new FormatException($"'{cron}' gives both a day of month and a day of week, which Quartz cannot combine.");
        }

        return $"0 {minute} {hour} {dayOfMonth} {month} {dayOfWeek}";
    }

    private static string ConvertDaysOfWeek(string field) =>
        string.Join(',', field.Split(',').Select(ConvertDayOfWeekPart));

    private static string ConvertDayOfWeekPart(string part)
    {
        var step = string.Empty;
        var slash = part.IndexOf('/');
        if (slash >= 0)
        {
            step = part[slash..];
            part = part[..slash];
        }

        if (part == "*")
        {
            return (step.Length > 0 ? "1" : "*") + step;
        }

        var range = part.Split('-');
        if (range.Length == 2 && IsNumber(range[0]) && IsNumber(range[1]))
        {
            var (from, to) = (Day(range[0]), int.Parse(range[1], CultureInfo.InvariantCulture) + 1);
            // A range that ends on unix 7 (Sunday) ends on Quartz 7 (Saturday) and adds Sunday (1).
            return to == 8 ? $"{from}-7{step},1" : $"{from}-{to}{step}";
        }

        return range.Length == 1 && IsNumber(part) ? Day(part) + step : part + step;
    }

    private static int Day(string unixDay) => int.Parse(unixDay, CultureInfo.InvariantCulture) % 7 + 1;

    private static bool IsNumber(string value) => value.Length > 0 && value.All(char.IsAsciiDigit);
}
