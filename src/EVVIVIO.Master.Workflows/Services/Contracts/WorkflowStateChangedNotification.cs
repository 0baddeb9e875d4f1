using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Services.Contracts;

public record WorkflowStateChangedNotification(long WorkflowSchemaId, Guid WorkflowInstanceId, WorkflowStatuses Status, DateTime? Time);
