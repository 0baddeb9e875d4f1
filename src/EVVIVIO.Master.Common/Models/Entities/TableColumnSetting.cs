using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// One column setting of a list table: the column and its place in the order of its kind.
/// </summary>
public class TableColumnSetting
{
    public string ColumnName { get; set; } = null!;
    public TableColumnSettingType SettingType { get; set; }
    public int OrderNum { get; set; }
}
