namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the user group list with its members and administrators.
/// </summary>
public class UserGroupFacadesListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public bool IsActiveDirectoryGroup { get; set; }

    [ColumnDefinition]
    public List<string> Users { get; set; }

    [ColumnDefinition]
    public List<string> Admins { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
