namespace Master.Services.WorkflowsUI.Diagram;

/// <summary>
/// Records the store's state after each undoable edit and walks back and forth through them.
/// </summary>
public interface IWorkflowStateHistoryManager
{
    Memento? Current { get; }
    Memento? InProgress { get; }

    void Initialize();

    void Push(DiagramAction action, Guid id);

    bool TryStartUndo();

    bool TryStartRedo();

    void ActionCompleted();
}
