using System.ComponentModel;

namespace Master.McpServer.Models;

/// <summary>
/// A single item in a data queue. Represents one unit of work with its
/// status, payload, timing, error details, and SLA information.
/// </summary>
[Description("A single item in a data queue. Represents one unit of work with its status, payload, timing, error details, and SLA information.")]
public record McpDataQueueItem(
    [property: Description("Unique identifier of the queue item")]
    long Id,

    [property: Description("ID of the data queue this item belongs to")]
    long DataQueueId,

    [property: Description("Current processing status (New, Processing, Processed, Failed, Canceled, TimedOut, Retried, Draft)")]
    string Status,

    [property: Description("Timestamp when the item was created")]
    DateTime CreationTime,

    [property: Description("Timestamp when processing started, or null if not yet started")]
    DateTime? ProcessStartTime,

    [property: Description("Timestamp when processing ended, or null if not yet finished")]
    DateTime? ProcessEndTime,

    [property: Description("The value written to the queue item")]
    string? Data,

    [property: Description("Priority of the item in the queue (0 = Low, 1 = Medium, 2 = High)")]
    int Priority,

    [property: Description("Date from which the item can be picked up for processing")]
    DateTime? PostponeDate,

    [property: Description("Date by which the item must be processed")]
    DateTime? DeadlineDate,

    [property: Description("Comment for the queue item")]
    string? Comment,

    [property: Description("Reference for the queue item. Can be used to identify the item in a get operation")]
    string? Reference,

    [property: Description("Error classification when processing failed (Technical or Business), or null if no error")]
    string? ErrorType,

    [property: Description("Short error message when processing failed")]
    string? ErrorComment,

    [property: Description("Full error details or stack trace when processing failed")]
    string? ErrorDetails,

    [property: Description("Number of retry attempts made, or null if retries are not used")]
    int? CurrentRetryNumber,

    [property: Description("Timestamp of the last retry attempt, or null if no retries occurred")]
    DateTime? LastRetryTime,

    [property: Description("Input data for further processing")]
    string? InputData,

    [property: Description("Detailed information about the processed queue item")]
    string? OutputData,

    [property: Description("Total time in queue in seconds (from creation to end)")]
    double? DurationTotal,

    [property: Description("Total processing execution time in seconds")]
    double? DurationProcess,

    [property: Description("SLA assigned to the queue item, in seconds")]
    int? SlaTotal,

    [property: Description("True if the item exceeded its SLA deadline")]
    bool SlaTotalFailed);
