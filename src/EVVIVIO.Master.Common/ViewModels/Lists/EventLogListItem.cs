namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the event log: one event and how its handling went.
/// </summary>
public class EventLogListItem
{
    [ColumnDefinition]
    public long Id { get; set; }

    [ColumnDefinition]
    public string EventType { get; set; }

    [ColumnDefinition]
    public string Status { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
