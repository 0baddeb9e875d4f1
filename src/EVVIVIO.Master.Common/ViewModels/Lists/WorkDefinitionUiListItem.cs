/*
 * Holds one work definition as a list row, with its project, queue, related agent group count, a
 * status and the time of that status. Id is marked Visible = false, and Project, Queue and
 * AccessGroup are IdNameItem objects.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the work definition list.
/// </summary>
public class WorkDefinitionUiListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public int RelatedAgentGroupCount { get; set; }

    [ColumnDefinition]
    public IdNameItem Project { get; set; }

    [ColumnDefinition]
    public IdNameItem Queue { get; set; }

    [ColumnDefinition]
    public int Success { get; set; }

    /// <summary>
    /// Status and StatusTime are both nullable, so a row may carry neither.
    /// </summary>
    [ColumnDefinition]
    public WorkStatus? Status { get; set; }

    [ColumnDefinition]
    public DateTime? StatusTime { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
