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
    public string Author { get; set; }

    /// <summary>
    /// The internal message the subscription listens to (such as "WorkStateChangedMessage").
    /// </summary>
    [ColumnDefinition]
    public string EventType { get; set; }

    [ColumnDefinition]
    public bool IsActive { get; set; }

    /// <summary>
    /// The action's name (such as "StartWorkflow").
    /// </summary>
    [ColumnDefinition]
    public string HandlerType { get; set; }

    [ColumnDefinition]
    public string AccessGroup { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition(Visible = false)]
    public string ObservableEntityId { get; set; }

    [ColumnDefinition(Visible = false)]
    public string ObservableEntityStatusName { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition(Visible = false)]
    public string HandlerEntityId { get; set; }
}
