// Stand-in for the QuartzCronGenerator package (not served): builds Quartz cron strings
// (seconds minutes hours day-of-month month day-of-week).
namespace QuartzCronGenerator;

public static class CronExpression
{
    /// <summary>Every <paramref name="seconds"/> seconds (1 to 59), from second 0 of each minute.</summary>
    public static string EveryNSeconds(int seconds)
    {
        Check(seconds, 1, 59, nameof(seconds));
        return $"0/{seconds} * * * * ?";
    }

    /// <summary>Every <paramref name="minutes"/> minutes (1 to 59), at second 0.</summary>
    public static string EveryNMinutes(int minutes)
    {
        Check(minutes, 1, 59, nameof(minutes));
        return $"0 0/{minutes} * * * ?";
    }

    /// <summary>Every day at <paramref name="hour"/>:<paramref name="minute"/>:00.</summary>
    public static string EveryDayAt(int hour, int minute)
    {
        Check(hour, 0, 23, nameof(hour));
        Check(minute, 0, 59, nameof(minute));
        return $"0 {minute} {hour} ? * *";
    }

    private static void Check(int value, int min, int max, string name)
    {
        if (value < min || value > max)
        {
            throw new ArgumentOutOfRangeException(name, value, $"must be between {min} and {max}");
        }
    }
}
