namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the data queue list with its item counts.
/// </summary>
public class DataQueueListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public QueueStateInfo State { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
