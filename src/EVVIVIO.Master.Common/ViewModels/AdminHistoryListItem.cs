/*
 * Columns of the administration history: a name, action time, status and comment per row, each
 * marked with ColumnDefinition, and Id set to Visible = false.
 */
namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the user administration history.
/// </summary>
public class AdminHistoryListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public DateTime ActionTime { get; set; }

    [ColumnDefinition]
    public string Status { get; set; }

    [ColumnDefinition]
    public string Comment { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
