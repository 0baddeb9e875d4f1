/*
 * Holds one host list row as settable properties, each tagged with ColumnDefinition; only Id and
 * Name set Visible to false.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the host list: the host with its agents and access group.
/// </summary>
public class HostListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition(Visible = false)]
    public string Name { get; set; }

    [ColumnDefinition]
    public HostFacadeListHostItem Host { get; set; }

    [ColumnDefinition]
    public List<HostFacadeListAgentItem> Agents { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public string Version { get; set; }

    /// <summary>
    /// IdNameItem has a nullable Id, so the access group can carry a name without an id.
    /// </summary>
    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Unlike CreatedOn, this can be null.
    /// </summary>
    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
