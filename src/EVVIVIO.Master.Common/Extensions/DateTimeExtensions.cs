namespace EVVIVIO.Master.Common.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// The UTC time shifted by the client's offset in hours, as date and time text in the current
    /// culture.
    /// </summary>
    public static string ToDateTimeString(this DateTime utcTime, double timeZoneOffsetHours = 0)
        => utcTime.AddHours(timeZoneOffsetHours).ToString("G");

    /// <summary>
    /// As above; null for no time.
    /// </summary>
    public static string? ToDateTimeString(this DateTime? utcTime, double timeZoneOffsetHours = 0)
        => utcTime?.ToDateTimeString(timeZoneOffsetHours);

    /// <summary>
    /// The date as short date text in the current culture.
    /// </summary>
    public static string ToDateString(this DateTime date) => date.ToString("d");

    /// <summary>
    /// The UTC time shifted by the client's offset in hours.
    /// </summary>
    public static DateTime ToClientTime(this DateTime utcTime, double timeZoneOffsetHours)
        => utcTime.AddHours(timeZoneOffsetHours);

    /// <summary>
    /// A client's time given back in UTC.
    /// </summary>
    public static DateTime ToUtcTime(this DateTime clientTime, double timeZoneOffsetHours)
        => clientTime.AddHours(-timeZoneOffsetHours);
}
