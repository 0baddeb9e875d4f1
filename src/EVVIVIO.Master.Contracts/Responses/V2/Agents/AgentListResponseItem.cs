namespace EVVIVIO.Master.Contracts.Responses.V2.Agents;

/// <summary>
/// An agent of the list with its connection state and current action.
/// </summary>
public class AgentListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public bool IsConnected { get; set; }

    public bool IsReconnecting { get; set; }

    public string Action { get; set; } = "";

    public long? AccessGroupId { get; set; }

    public List<long> AgentGroupIds { get; set; } = [];
}
