namespace EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;

/// <summary>
/// A stored schedule definition; ScheduleMode is a ScheduleMode name.
/// </summary>
public class ScheduleDefinitionDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string ScheduleMode { get; set; } = null!;

    public string? CronExpression { get; set; }

    public string? CalendarData { get; set; }

    public string? CalendarStartTimes { get; set; }
}
