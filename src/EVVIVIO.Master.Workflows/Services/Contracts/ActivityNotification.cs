namespace EVVIVIO.Master.Workflows.Services.Contracts;

public record ActivityNotification(long WorkflowSchemaId, Guid WorkflowInstanceId, List<ActivityStateNotification> ActivityStates);
