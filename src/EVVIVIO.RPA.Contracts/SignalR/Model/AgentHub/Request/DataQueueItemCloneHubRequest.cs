namespace EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Request;

/// <summary>
/// An agent's request to clone a data queue item; a null value keeps the original item's value.
/// </summary>
public class DataQueueItemCloneHubRequest
{
    public long OriginalDataQueueItemId { get; set; }

    public string? Data { get; set; }

    public int? Status { get; set; }

    public int? Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public int? SlaTotal { get; set; }
}
