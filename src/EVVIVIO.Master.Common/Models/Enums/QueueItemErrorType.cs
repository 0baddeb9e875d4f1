namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Why a data queue item failed.
/// No caller names a member yet.
/// </summary>
public enum QueueItemErrorType
{
}
