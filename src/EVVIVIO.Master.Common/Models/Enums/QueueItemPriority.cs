namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Priority of a data queue item (the values the data queue screens offer).
/// </summary>
public enum QueueItemPriority
{
    Low = 0,
    Medium = 1,
    High = 2
}
