namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the event subscription list.
/// </summary>
public class EventSubscriptionListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public bool IsActive { get; set; }

    [ColumnDefinition]
    public string Author { get; set; }

    [ColumnDefinition]
    public string AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
