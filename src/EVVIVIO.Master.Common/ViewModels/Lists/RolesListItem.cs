namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the role list.
/// </summary>
public class RolesListItem
{
    [ColumnDefinition(Visible = false)]
    public string Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string NormalizedName { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
