/*
 * Holds one schedule definition as a list row, with Id marked Visible = false and ScheduleMode an
 * enum from Models.Enums.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the schedule definition list.
/// </summary>
public class ScheduleDefinitionListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public ScheduleMode ScheduleMode { get; set; }

    /// <summary>
    /// The execution time is carried as text, not as a DateTime or TimeSpan.
    /// </summary>
    [ColumnDefinition]
    public string ExecutionTime { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
