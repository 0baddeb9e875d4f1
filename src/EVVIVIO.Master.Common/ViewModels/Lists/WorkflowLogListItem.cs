/*
 * Holds one activity of a workflow run as a log row. It ties the run's Guid and workflow name to
 * the activity's name, Guid, times and comment. Id and IsWorkflowDeleted are marked Visible =
 * false.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the workflow log: one activity of a workflow run.
/// </summary>
public class WorkflowLogListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public Guid WorkflowInstanceId { get; set; }

    [ColumnDefinition]
    public string WorkflowName { get; set; }

    [ColumnDefinition(Visible = false)]
    public bool IsWorkflowDeleted { get; set; }

    [ColumnDefinition]
    public string User { get; set; }

    [ColumnDefinition]
    public string StartType { get; set; }

    /// <summary>
    /// Both times are nullable here, unlike StartTime in the run history row.
    /// </summary>
    [ColumnDefinition]
    public DateTime? StartTime { get; set; }

    [ColumnDefinition]
    public DateTime? EndTime { get; set; }

    [ColumnDefinition]
    public string ActivityName { get; set; }

    [ColumnDefinition]
    public Guid ActivityId { get; set; }

    [ColumnDefinition]
    public string Comment { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
