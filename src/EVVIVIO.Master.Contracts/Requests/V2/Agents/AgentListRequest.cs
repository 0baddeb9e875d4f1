namespace EVVIVIO.Master.Contracts.Requests.V2.Agents;

/// <summary>
/// Filter of the agent list: a search term and an access group.
/// </summary>
public class AgentListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
