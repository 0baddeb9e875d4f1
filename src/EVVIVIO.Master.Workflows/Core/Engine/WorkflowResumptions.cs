using System.Collections.Concurrent;
using EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// Activities of runs that wait for a <see cref="WorkflowReadyToResumeMessage"/>: a message for a
/// waiting run and activity ends the wait with its events; other messages are dropped.
/// </summary>
public sealed class WorkflowResumptions : IDisposable
{
    private readonly ConcurrentDictionary<(Guid InstanceId, Guid ActivityId), TaskCompletionSource<List<string>>> _waiting = new();
    private readonly IDisposable _subscription;

    public WorkflowResumptions(InternalEventObservable<WorkflowReadyToResumeMessage> messages) =>
        _subscription = messages.Subscribe(m =>
        {
            if (_waiting.TryRemove((m.WorkflowInstanceId, m.ActivityId), out var waiting))
            {
                waiting.TrySetResult(m.Events);
            }
        });

    /// <summary>
    /// Starts waiting at once; the task ends with the events of the message, or is cancelled.
    /// </summary>
    public Task<List<string>> WaitAsync(Guid instanceId, Guid activityId, CancellationToken cancellationToken)
    {
        var waiting = new TaskCompletionSource<List<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
        _waiting[(instanceId, activityId)] = waiting;
        cancellationToken.Register(() =>
        {
            _waiting.TryRemove(new KeyValuePair<(Guid, Guid), TaskCompletionSource<List<string>>>((instanceId, activityId), waiting));
            waiting.TrySetCanceled(cancellationToken);
        });
        return waiting.Task;
    }

    public void Dispose() => _subscription.Dispose();
}
