/*
 * Holds one scheduler as a list row: whether it is active, the work and workflow definitions it
 * refers to, its schedule definition and its next execution time. Id and JobId are marked Visible
 * = false.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the scheduler list: what it starts, on which schedule, and when next.
/// </summary>
public class SchedulerListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public bool IsActive { get; set; }

    [ColumnDefinition]
    public IdNameItem WorkDefinition { get; set; }

    [ColumnDefinition]
    public IdNameItem WorkflowDefinition { get; set; }

    [ColumnDefinition(Visible = false)]
    public string? JobId { get; set; }

    [ColumnDefinition]
    public SchedulerListScheduleDefinitionItem ScheduleDefinition { get; set; }

    /// <summary>
    /// Nullable, so a row can have no next execution time.
    /// </summary>
    [ColumnDefinition]
    public DateTime? NextExecutionTime { get; set; }

    /// <summary>
    /// Here the offset is text, while SchedulerDetailsResponse keeps AuthorTimeZoneOffset as an
    /// int.
    /// </summary>
    [ColumnDefinition]
    public string AuthorTimeZoneOffset { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
