/*
 * Turns the workflow notification service's two reactive streams into Fluxor actions for the
 * workflow schema given by the cascading WorkflowSchemaId. OnInitialized subscribes to both
 * streams, and each matching event becomes one update action, so execution status reaches the
 * store rather than living in this component. Dispose releases both subscriptions; without it the
 * callbacks would keep dispatching after the component is removed.
 */
using Fluxor;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Services.Contracts;
using System;
using System.Reactive.Linq;

namespace Master.Pages.Workflows.Components.SubscriptionHub;

public partial class SubscriptionHub : ComponentBase, IDisposable
{
    [Inject] public IDispatcher Dispatcher { get; set; } = null!;

    [Inject] public IWorkflowNotificationService WorkflowNotificationService { get; set; } = null!;

    [CascadingParameter] public long? WorkflowSchemaId { get; set; }

    private IDisposable? _activitiesSubscription;

    private IDisposable? _workflowsSubscription;

    protected override void OnInitialized()
    {
        // The filter reads WorkflowSchemaId each time an event arrives, not when subscribing, so a
        // later change to the cascading value changes which events pass.
        _activitiesSubscription = WorkflowNotificationService.ActivityNotificationsStream
            .Where(e => e.WorkflowSchemaId == WorkflowSchemaId)
            .Subscribe(e =>
            {
                // ToDictionary keys the states by ActivityId and throws ArgumentException if two
                // states in one event share an id.
                Dispatcher.Dispatch
                (
                    new UpdateActivityExecutingStatusAction
                    (
                        e.WorkflowSchemaId,
                        e.WorkflowInstanceId,
                        e.ActivityStates
                            .ToDictionary(k => k.ActivityId, v =>
                                new UpdatedActivityStatus(v.Status, v.IsCurrent)))
                );
            });

        _workflowsSubscription = WorkflowNotificationService.WorkflowStateChangedStream
            .Where(e => e.WorkflowSchemaId == WorkflowSchemaId)
            .Subscribe(e =>
            {
                Dispatcher.Dispatch
                (
                    new UpdateWorkflowExecutingStatusAction
                    (
                        e.WorkflowSchemaId,
                        e.WorkflowInstanceId,
                        e.Status,
                        e.Time
                    )
                );
            });
    }

    public void Dispose()
    {
        // The null-conditional calls cover Dispose running before OnInitialized has created the
        // subscriptions.
        _activitiesSubscription?.Dispose();
        _workflowsSubscription?.Dispose();
    }
}
