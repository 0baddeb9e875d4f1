/*
 * Keeps undo and redo history for the workflow canvas as two stacks of Memento snapshots around
 * Current. Undo and redo run in two phases. StartUndo or StartRedo moves Current onto the opposite
 * stack and parks the target in InProgress; ActionCompleted then makes it Current. In between,
 * CanUndo and CanRedo are false. Push and ActionCompleted dispatch the new flags to the store.
 */
using Fluxor;

using Master.Services.WorkflowsUI.Diagram;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;

using Microsoft.Extensions.Logging;

namespace Master.Services.WorkflowsUI.Diagram;

internal class WorkflowStateHistory(IDispatcher dispatcher, ILogger<WorkflowStateHistory> logger) : IWorkflowStateHistory
{
    private readonly IDispatcher dispatcher = dispatcher;
    private readonly ILogger<WorkflowStateHistory> _logger = logger;
    private readonly Stack<Memento> undoStack = new();
    private readonly Stack<Memento> redoStack = new();

    public bool ActionIsCompleted => InProgress == null;
    public Memento? Current { get; private set; }
    public Memento? InProgress { get; private set; }

    public bool CanUndo => undoStack.Count > 0 && ActionIsCompleted && Current != null;
    public bool CanRedo => redoStack.Count > 0 && ActionIsCompleted && Current != null;

    public void Initialize(Memento memento)
    {
        Current = memento;
    }

    /// <summary>
    /// Requires Initialize first. After Initialize(A) then Push(B), the undo stack holds A and
    /// Current is B. The redo stack is emptied because a new edit invalidates anything undone.
    /// </summary>
    public void Push(Memento memento)
    {
        if (Current == null)
        {
            throw new InvalidOperationException("Cannot push before initialization");
        }

        undoStack.Push(Current);
        Current = memento;
        redoStack.Clear();

        _logger.LogInformation($"\r\nPush {memento.Action}|{memento.Id}");

        dispatcher.Dispatch(new WorkflowCanvasStateHistoryUpdateAction(CanUndo, CanRedo));
    }

    /// <summary>
    /// Current is unchanged until ActionCompleted, so the log names the snapshot being left.
    /// </summary>
    public void StartUndo()
    {
        if (!CanUndo)
            throw new InvalidOperationException("Cannot undo");

        var memento = undoStack.Pop();
        redoStack.Push(Current!);
        InProgress = memento;
        _logger.LogInformation($"\r\nStartUndo {Current!.Action}|{Current.Id}");
    }

    public void StartRedo()
    {
        if (!CanRedo)
            throw new InvalidOperationException("Cannot redo");

        var memento = redoStack.Pop();
        undoStack.Push(Current!);
        InProgress = memento;
        _logger.LogInformation($"\r\nStartRedo {Current!.Action}|{Current.Id}");
    }

    /// <summary>
    /// Current and InProgress are left as they are.
    /// </summary>
    public void Clear()
    {
        undoStack.Clear();
        redoStack.Clear();
        _logger.LogInformation($"\r\nClear");
    }

    /// <summary>
    /// Must follow StartUndo or StartRedo; with nothing in progress, Current becomes null.
    /// Continuing the example, completing the undo of B makes A Current, leaves the undo stack
    /// empty and keeps B on the redo stack.
    /// </summary>
    public void ActionCompleted()
    {
        Current = InProgress;
        InProgress = null;

        _logger.LogInformation($"\r\nActionCompleted {Current!.Action}|{Current.Id}");

        dispatcher.Dispatch(new WorkflowCanvasStateHistoryUpdateAction(CanUndo, CanRedo));
    }
}
