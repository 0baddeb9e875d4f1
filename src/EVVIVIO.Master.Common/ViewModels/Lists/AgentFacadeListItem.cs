namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the read-only agent list: the agent with its access group and agent groups.
/// </summary>
public class AgentFacadeListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public AgentFacadeListAgentItem Agent { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public List<AgentGroupInfo> AgentGroups { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
