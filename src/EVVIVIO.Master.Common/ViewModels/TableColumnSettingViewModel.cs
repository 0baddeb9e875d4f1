namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// One saved setting of a table column: the setting type by name, the column and its position.
/// </summary>
public class TableColumnSettingViewModel
{
    public string SettingType { get; set; }

    public string ColumnName { get; set; }

    public int Order { get; set; }
}
