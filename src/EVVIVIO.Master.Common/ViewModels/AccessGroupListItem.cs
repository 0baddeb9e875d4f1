/*
 * Columns of the access group list, each marked with ColumnDefinition; only Id sets Visible to
 * false.
 */
namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the access group list.
/// </summary>
public class AccessGroupListItem
{
    /// <summary>
    /// Id stays on the row even though its column is marked not visible.
    /// </summary>
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
