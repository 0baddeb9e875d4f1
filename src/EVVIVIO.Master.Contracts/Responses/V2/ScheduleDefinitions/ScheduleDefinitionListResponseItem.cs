namespace EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;

/// <summary>
/// A schedule definition of the list; ScheduleMode is a ScheduleMode name.
/// </summary>
public class ScheduleDefinitionListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string ScheduleMode { get; set; } = null!;

    public string? ExecutionTime { get; set; }
}
