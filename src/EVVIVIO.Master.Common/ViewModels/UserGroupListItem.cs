namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the user group list.
/// </summary>
public class UserGroupListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public bool IsActiveDirectoryGroup { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
