/*
 * Carries the name by which a calendar is looked up.
 */
namespace Master.ApiModels;

public class ScheduleTypeGetGetCalendarByNameApiData
{
    public string Name { get; set; } = null!;
}
