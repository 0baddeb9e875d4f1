namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Why a data queue item failed; a business error is not retried, any other type is technical.
/// </summary>
public enum QueueItemErrorType
{
    Business,
}
