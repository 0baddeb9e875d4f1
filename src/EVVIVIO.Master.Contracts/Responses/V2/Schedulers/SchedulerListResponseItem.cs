namespace EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

/// <summary>
/// A scheduler of the list: what it starts, on which schedule, and when next.
/// </summary>
public class SchedulerListResponseItem
{
    public long Id { get; set; }

    public IdNameApiItemModel? WorkDefinition { get; set; }

    public IdNameApiItemModel? WorkflowDefinition { get; set; }

    public SchedulerListScheduleDefinitionItemApiModel ScheduleDefinition { get; set; } = null!;

    public bool IsActive { get; set; }

    public DateTime? NextExecutionTime { get; set; }

    public string? AuthorTimeZoneOffset { get; set; }

    public long? AccessGroupId { get; set; }
}
