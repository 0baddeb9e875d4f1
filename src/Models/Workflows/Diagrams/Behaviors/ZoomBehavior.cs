/*
 * Copies every diagram zoom change into the store by dispatching the new zoom value. It subscribes
 * in the constructor and unsubscribes in Dispose.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Behaviors;
using Fluxor;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using System;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public sealed class ZoomBehavior : Behavior
{
    private readonly IDispatcher _dispatcher;

    public ZoomBehavior(Diagram diagram, IDispatcher dispatcher)
      : base(diagram)
    {
        base.Diagram.ZoomChanged += new Action(this.OnZoomChanged);
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Reads Diagram.Zoom when the event fires, so the dispatched value is the zoom after the
    /// change.
    /// </summary>
    private void OnZoomChanged() => _dispatcher.Dispatch(new Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions.UpdateWorkflowZoomScrollAction(base.Diagram.Zoom));

    public override void Dispose() => base.Diagram.ZoomChanged -= new Action(this.OnZoomChanged);
}
