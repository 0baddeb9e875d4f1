using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;

/// <summary>
/// A run of a workflow schema started or changed its status.
/// </summary>
public sealed record WorkflowStateChangedMessage(Guid WorkflowInstanceId, long WorkflowSchemaId, WorkflowStatuses Status);
