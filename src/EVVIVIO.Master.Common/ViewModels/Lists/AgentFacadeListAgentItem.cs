using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The agent of an agent row with its connection state and what it is doing.
/// </summary>
public class AgentFacadeListAgentItem
{
    public long Id { get; set; }

    public string Name { get; set; }

    public bool IsConnect { get; set; }

    public bool IsReconnecting { get; set; }

    public AgentAction? Action { get; set; }
}
