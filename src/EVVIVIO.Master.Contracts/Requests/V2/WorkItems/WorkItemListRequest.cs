using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.WorkItems;

/// <summary>
/// A page of the work item list, optionally of one work definition or one work queue.
/// </summary>
public class WorkItemListRequest
{
    [Range(0, int.MaxValue)]
    public int Offset { get; set; }

    [Range(1, int.MaxValue)]
    public int Limit { get; set; } = 100;

    public long? WorkDefinitionId { get; set; }

    public long? WorkQueueId { get; set; }
}
