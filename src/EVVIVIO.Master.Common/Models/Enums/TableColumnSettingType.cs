namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Kinds of stored table column settings: a column's quick filter shown by default, a column shown
/// or hidden at its place in the column order, a column sorted by at its place among the sorters.
/// </summary>
public enum TableColumnSettingType
{
    DefaultFastFilter,
    Visible,
    Hidden,
    SortAscending,
    SortDescending,
}
