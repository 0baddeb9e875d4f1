namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the file storage settings list.
/// </summary>
public class WarehouseSettingsViewModelListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Type { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
