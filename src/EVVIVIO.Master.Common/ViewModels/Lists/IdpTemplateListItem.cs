/*
 * Columns of the document template list: name, description, times, and the access group as an
 * IdNameItem. Only Id is marked not visible.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the document template list.
/// </summary>
public class IdpTemplateListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    /// <summary>
    /// An object column, not a plain string.
    /// </summary>
    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
