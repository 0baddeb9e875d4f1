namespace Master.Services.WorkflowsUI.Diagram;

/// <summary>
/// Undo and redo stacks of workflow states.
/// </summary>
public interface IWorkflowStateHistory
{
    bool ActionIsCompleted { get; }
    Memento? Current { get; }
    Memento? InProgress { get; }
    bool CanUndo { get; }
    bool CanRedo { get; }

    void Initialize(Memento memento);

    void Push(Memento memento);

    void StartUndo();

    void StartRedo();

    void ActionCompleted();
}
