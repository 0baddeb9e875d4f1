/*
 * Columns of the data queue item list. Several names differ from DataQueueItem's:
 * CurrentRetryAmount, DeadlineTime and PostponeTime stand beside the entity's CurrentRetryNumber,
 * DeadlineDate and PostponeDate. Priority is a QueueItemPriority enum here, while the entity
 * stores an int.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the item list of one data queue.
/// </summary>
public class DataQueueDetailsListItem
{
    /// <summary>
    /// Id is a visible column here, with no Visible = false.
    /// </summary>
    [ColumnDefinition]
    public long Id { get; set; }

    [ColumnDefinition]
    public QueueItemStatus Status { get; set; }

    [ColumnDefinition]
    public QueueItemPriority Priority { get; set; }

    [ColumnDefinition]
    public int? CurrentRetryAmount { get; set; }

    [ColumnDefinition]
    public DateTime? DeadlineTime { get; set; }

    [ColumnDefinition]
    public DateTime? PostponeTime { get; set; }

    [ColumnDefinition]
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Non-nullable here though nullable on the entity, so an unset value reads as
    /// DateTime.MinValue.
    /// </summary>
    [ColumnDefinition]
    public DateTime UpdateTime { get; set; }

    [ColumnDefinition]
    public DateTime? ProcessEndTime { get; set; }

    [ColumnDefinition]
    public string Comment { get; set; }

    [ColumnDefinition]
    public string Reference { get; set; }

    [ColumnDefinition]
    public QueueItemErrorType? ErrorType { get; set; }

    [ColumnDefinition]
    public string ErrorMessage { get; set; }

    [ColumnDefinition]
    public string InputData { get; set; }

    [ColumnDefinition]
    public string Data { get; set; }

    [ColumnDefinition]
    public string Table { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
