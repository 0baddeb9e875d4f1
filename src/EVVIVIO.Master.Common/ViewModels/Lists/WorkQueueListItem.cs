/*
 * Holds one work queue as a list row. Its name and description sit under WorkQueue-prefixed
 * properties, it lists license names, and State carries a QueueStateInfo object in one column. Id
 * is marked Visible = false.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the work queue list with its item counts.
/// </summary>
public class WorkQueueListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string WorkQueueName { get; set; }

    [ColumnDefinition]
    public string WorkQueueDescription { get; set; }

    [ColumnDefinition]
    public WorkQueueType WorkQueueType { get; set; }

    /// <summary>
    /// Several license names may belong to one queue.
    /// </summary>
    [ColumnDefinition]
    public List<string> LicenseNames { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public QueueStateInfo State { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
