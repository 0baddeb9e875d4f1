namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The fixed column behaviour of a list table, by camel-cased column name.
/// </summary>
public class TableSpecification
{
    public List<string> ColumnsHidingDisabled { get; set; } = [];

    public List<string> ColumnsSortingDisabled { get; set; } = [];

    public List<string> ColumnsWithFastFilter { get; set; } = [];

    public List<string> ColumnsWithDefaultFastFilters { get; set; } = [];
}
