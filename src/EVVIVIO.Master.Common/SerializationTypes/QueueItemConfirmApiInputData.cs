using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// What a robot reports for one processed queue item; the error fields apply when IsSuccess is false.
/// </summary>
public class QueueItemConfirmApiInputData
{
    public long Id { get; set; }

    public bool IsSuccess { get; set; }

    public string? ErrorComment { get; set; }

    public QueueItemErrorType? ErrorType { get; set; }

    public string? ErrorDetails { get; set; }

    public string? OutputData { get; set; }
}
