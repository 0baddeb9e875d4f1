namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;

/// <summary>
/// A stored scheduler as it is shown and edited.
/// </summary>
public class SchedulerModelEdit : SchedulerModel
{
    public long ScheduleDefinitionId { get; set; }

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
