namespace EVVIVIO.Master.Workflows.Services.Contracts;

/// <summary>
/// Streams the progress of running workflows.
/// </summary>
public interface IWorkflowNotificationService
{
    IObservable<ActivityNotification> ActivityNotificationsStream { get; }

    IObservable<WorkflowStateChangedNotification> WorkflowStateChangedStream { get; }
}
