using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;

namespace Master.Store.WorkflowCanvasUseCase;

public interface IWorkflowSequenceInitializer
{
    /// <summary>
    /// The store's state for a saved or new workflow.
    /// </summary>
    Task<WorkflowSequenceState> Initialize(WorkflowModel model);
}
