using System.Reactive.Linq;
using System.Reactive.Subjects;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace EVVIVIO.Master.Workflows.Services;

/// <summary>
/// Passes the engine's progress to whoever listens (the designer pages), as it happens.
/// </summary>
public sealed class WorkflowNotificationService : IWorkflowNotificationService, IDisposable
{
    private readonly Subject<ActivityNotification> _activities = new();
    private readonly Subject<WorkflowStateChangedNotification> _states = new();

    public IObservable<ActivityNotification> ActivityNotificationsStream => _activities.AsObservable();

    public IObservable<WorkflowStateChangedNotification> WorkflowStateChangedStream => _states.AsObservable();

    // Branches of a run report at the same time; observers get one notification at a time.
    public void Publish(ActivityNotification notification)
    {
        lock (_activities)
        {
            _activities.OnNext(notification);
        }
    }

    public void Publish(WorkflowStateChangedNotification notification)
    {
        lock (_states)
        {
            _states.OnNext(notification);
        }
    }

    public void Dispose()
    {
        _activities.Dispose();
        _states.Dispose();
    }
}
