namespace EVVIVIO.Master.Contracts.Requests.V2.Works;

/// <summary>
/// Filter of the work definition list; Status is a WorkStatus name.
/// </summary>
public class WorkDefinitionListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }

    public long? AgentId { get; set; }

    public long? ProjectId { get; set; }

    public long? QueueId { get; set; }

    public string? Status { get; set; }
}
