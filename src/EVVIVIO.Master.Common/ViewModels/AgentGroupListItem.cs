namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the agent group list.
/// </summary>
public class AgentGroupListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
