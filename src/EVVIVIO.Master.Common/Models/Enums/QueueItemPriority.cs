namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Priority of a data queue item.
/// No caller names a member yet.
/// </summary>
public enum QueueItemPriority
{
}
