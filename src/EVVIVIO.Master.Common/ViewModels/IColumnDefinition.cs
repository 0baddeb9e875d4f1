namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// How a list column is shown by default: visible or not, and its minimum width in pixels.
/// </summary>
public interface IColumnDefinition
{
    bool Visible { get; }

    int MinWidth { get; }
}
