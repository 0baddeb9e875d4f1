namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A table column as the list page's script receives it: title, field, visibility and widths.
/// </summary>
public class ColumnDefinitionModel
{
    public string Title { get; set; }

    public string Field { get; set; }

    public bool Visible { get; set; }

    public int MinWidth { get; set; }

    public int? Width { get; set; }

    public int? MaxWidth { get; set; }

    public int? WidthGrow { get; set; }

    /// <summary>
    /// A growing column with the title and the defaults of its ColumnDefinitionAttribute. The list name
    /// is the list the column belongs to.
    /// </summary>
    public static ColumnDefinitionModel CreateDefault(string listName, string field, string title, IColumnDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);

        return new ColumnDefinitionModel
        {
            Title = title,
            Field = field,
            Visible = definition.Visible,
            MinWidth = definition.MinWidth,
            WidthGrow = 1
        };
    }
}
