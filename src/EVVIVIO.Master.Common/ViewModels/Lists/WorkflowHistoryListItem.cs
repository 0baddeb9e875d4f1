/*
 * Holds one workflow run as a history row, keyed by a Guid rather than a long. Id and
 * IsWorkflowDeleted are marked Visible = false, and StartType and Status come as text, not enums.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the workflow run history.
/// </summary>
public class WorkflowHistoryListItem
{
    [ColumnDefinition(Visible = false)]
    public Guid Id { get; set; }

    [ColumnDefinition]
    public string WorkflowName { get; set; }

    [ColumnDefinition(Visible = false)]
    public bool IsWorkflowDeleted { get; set; }

    [ColumnDefinition]
    public string StartType { get; set; }

    [ColumnDefinition]
    public string Status { get; set; }

    [ColumnDefinition]
    public DateTime StartTime { get; set; }

    /// <summary>
    /// EndTime may be null, while StartTime may not.
    /// </summary>
    [ColumnDefinition]
    public DateTime? EndTime { get; set; }

    [ColumnDefinition]
    public string Message { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
