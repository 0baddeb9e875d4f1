/*
 * Pairs a workflow sequence state with a diagram action and a Guid, all set by the constructor and
 * writable afterwards.
 */
using Master.Store.WorkflowCanvasUseCase;

namespace Master.Services.WorkflowsUI.Diagram;

public class Memento
{
    public WorkflowSequenceState State { get; set; }
    public DiagramAction Action { get; set; }
    public Guid Id { get; set; }

    public Memento(WorkflowSequenceState state, DiagramAction action, Guid id)
    {
        State = state;
        Action = action;
        Id = id;
    }
}
