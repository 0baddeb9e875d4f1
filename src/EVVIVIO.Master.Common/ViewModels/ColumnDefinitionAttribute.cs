namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Marks a property of a list row as a table column. Every public property of a row type that a list
/// screen shows carries it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ColumnDefinitionAttribute : Attribute, IColumnDefinition
{
    public bool Visible { get; set; } = true;

    public int MinWidth { get; set; } = 100;
}
