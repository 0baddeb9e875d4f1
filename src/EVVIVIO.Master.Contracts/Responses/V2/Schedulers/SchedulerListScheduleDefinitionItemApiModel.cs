namespace EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

/// <summary>
/// The schedule definition of a scheduler list row; ScheduleMode is a ScheduleMode name.
/// </summary>
public class SchedulerListScheduleDefinitionItemApiModel
{
    public long? Id { get; set; }

    public string Name { get; set; } = null!;

    public string ScheduleMode { get; set; } = null!;
}
