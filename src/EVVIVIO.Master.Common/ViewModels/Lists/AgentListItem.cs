namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the agent list: the agent with its host and agent groups.
/// </summary>
public class AgentListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public AgentFacadeListAgentItem Agent { get; set; }

    [ColumnDefinition]
    public IdNameItem Host { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public List<AgentGroupInfo> AgentGroups { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
