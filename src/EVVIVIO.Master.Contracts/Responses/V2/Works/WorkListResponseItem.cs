namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// A work definition of the list with the status of its last run.
/// </summary>
public class WorkListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? QueueId { get; set; }

    public WorkListResponseProjectItem Project { get; set; } = null!;

    public WorkListResponseStatusItem Status { get; set; } = null!;

    public long? AccessGroupId { get; set; }
}
