using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;

/// <summary>
/// A work item of a work definition was queued or changed its status.
/// </summary>
public sealed record WorkStateChangedMessage(long WorkItemId, long WorkDefinitionId, WorkStatus Status);
