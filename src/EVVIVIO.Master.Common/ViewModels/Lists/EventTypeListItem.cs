/*
 * Holds one custom event type as a list table row; each marked property becomes a column, visible
 * by default with a 100-pixel minimum width.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the custom event type list.
/// </summary>
public class EventTypeListItem
{
    /// <summary>
    /// Visible = false hides the id column by default.
    /// </summary>
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public bool IsActive { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
