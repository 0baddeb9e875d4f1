namespace EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;

/// <summary>
/// A waiting activity of a workflow run may go on: the events name what happened (for a
/// confirmation, the answer path chosen).
/// </summary>
public sealed record WorkflowReadyToResumeMessage(long WorkflowSchemaId, Guid WorkflowInstanceId, Guid ActivityId, List<string> Events);
