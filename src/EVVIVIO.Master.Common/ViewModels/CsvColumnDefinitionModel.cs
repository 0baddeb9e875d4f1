namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A column of a CSV export: its header.
/// </summary>
public class CsvColumnDefinitionModel(string title)
{
    public string Title { get; } = title;
}
