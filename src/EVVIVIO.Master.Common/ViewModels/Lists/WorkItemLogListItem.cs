namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the work item log list: one log message of a robot run.
/// </summary>
public class WorkItemLogListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public EVVIVIO.Master.Common.Models.LogLevel Level { get; set; }

    [ColumnDefinition]
    public DateTime Time { get; set; }

    [ColumnDefinition]
    public string Message { get; set; }

    [ColumnDefinition]
    public IdNameItem WorkDefinition { get; set; }

    [ColumnDefinition]
    public IdNameItem Project { get; set; }

    [ColumnDefinition]
    public IdNameItem Agent { get; set; }

    [ColumnDefinition]
    public long WorkItemId { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
