using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;

/// <summary>
/// An item of a data queue was added or changed its status.
/// </summary>
public sealed record DataQueueStateChangedMessage(long DataQueueItemId, long DataQueueId, QueueItemStatus Status);
