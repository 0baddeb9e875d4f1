namespace Master.Common;

/// <summary>
/// The clock. Now is UTC: callers compare it with UTC times and add author time-zone offsets to it.
/// </summary>
public interface IDateTimeProvider
{
    DateTime Now { get; }
}
