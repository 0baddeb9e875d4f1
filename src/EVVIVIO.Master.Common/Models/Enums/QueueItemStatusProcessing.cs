namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Status a workflow gives a data queue item it processed.
/// No caller names a member yet.
/// </summary>
public enum QueueItemStatusProcessing
{
}
