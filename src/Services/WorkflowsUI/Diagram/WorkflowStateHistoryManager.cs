/*
 * Adapts the history to the Fluxor sequence state. Each snapshot captures
 * WorkflowSequenceState.Value with an action and an id. The Try methods return false instead of
 * throwing when no step is possible.
 */
using Fluxor;

using Master.Store.WorkflowCanvasUseCase;

namespace Master.Services.WorkflowsUI.Diagram;

public class WorkflowStateHistoryManager(
    IState<WorkflowSequenceState> sequenceState,
    IWorkflowStateHistory history
    ) : IWorkflowStateHistoryManager
{
    private IState<WorkflowSequenceState> SequenceState { get; } = sequenceState;
    private IWorkflowStateHistory History { get; } = history;

    public Memento? Current => History.Current;
    public Memento? InProgress => History.InProgress;

    public void Initialize()
    {
        History.Initialize(new Memento(SequenceState.Value, DiagramAction.Start, Guid.Empty));
    }

    public void Push(DiagramAction action, Guid id)
    {
        // Snapshots requested while an undo or redo is still in progress are dropped rather than
        // recorded.
        if (!History.ActionIsCompleted)
            return;

        History.Push(new Memento(SequenceState.Value, action, id));
    }

    public bool TryStartUndo()
    {
        if (!History.CanUndo)
            return false;

        History.StartUndo();
        return true;
    }

    public bool TryStartRedo()
    {
        if (!History.CanRedo)
            return false;

        History.StartRedo();
        return true;
    }

    public void ActionCompleted()
    {
        History.ActionCompleted();
    }
}
