/*
 * Model of one finished queue item: its id and success flag, optional error comment, type and
 * details for a failure, and optional output data.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// The end of an item's processing as the robot reports it.
/// </summary>
public class DataQueueItemConfirmModel
{
    /// <summary>
    /// Only id and isSuccess are required; every other field defaults to null, so new(5, true)
    /// reports a plain success.
    /// </summary>
    public DataQueueItemConfirmModel(
        long id,
        bool isSuccess,
        string? errorComment = null,
        QueueItemErrorType? errorType = null,
        string? errorDetails = null,
        string? outputData = null)
    {
        Id = id;
        IsSuccess = isSuccess;
        ErrorComment = errorComment;
        ErrorType = errorType;
        ErrorDetails = errorDetails;
        OutputData = outputData;
    }

    public long Id { get; set; }

    public bool IsSuccess { get; set; }

    public string? ErrorComment { get; set; }

    public QueueItemErrorType? ErrorType { get; set; }

    public string? ErrorDetails { get; set; }

    public string? OutputData { get; set; }
}
