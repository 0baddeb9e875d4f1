namespace Master.Models.ScheduleTypes.Response;

/// <summary>
/// Describes a calendar, which specifies the dates that a schedule should fire on.
/// </summary>
[Serializable]
public class Calendar
{
    /// <summary>
    /// To include the specified dates, add them to this list
    /// </summary>
    public List<DateOnly> Dates { get; set; }
}
