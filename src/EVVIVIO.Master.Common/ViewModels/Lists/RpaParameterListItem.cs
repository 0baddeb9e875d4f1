/*
 * Holds one RPA parameter as a list row: its Key, a DataType and the Value as text. Unlike most
 * rows here, Id has a plain ColumnDefinition without Visible = false.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the RPA parameter list.
/// </summary>
public class RpaParameterListItem
{
    [ColumnDefinition]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Key { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public DataType Type { get; set; }

    /// <summary>
    /// Kept as a string whatever Type says.
    /// </summary>
    [ColumnDefinition]
    public string Value { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
