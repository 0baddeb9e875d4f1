namespace Master.Common;

/// <summary>
/// The system clock, in UTC.
/// </summary>
public class DateTimeProvider : IDateTimeProvider
{
    public DateTime Now => DateTime.UtcNow;
}
