/*
 * Moves the workflow's loading, change and error flags through fetching, diagram initialization,
 * status updates, saving and creation.
 */
using Fluxor;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceReducers
{
    /// <summary>
    /// Fetching turns loading on and clears any earlier critical error.
    /// </summary>
    [ReducerMethod(typeof(WorkflowCanvasActions.FetchWorkflowByIdAction))]
    public static WorkflowSequenceState ReduceFetchDiagramAction(WorkflowSequenceState state) =>
        state with { IsLoading = true, IsCriticalErrorOccured = false };

    /// <summary>
    /// Replaces the whole state with the fetched snapshot but keeps IsLoading true. Only
    /// DiagramInitializationFinishedAction, handled below, turns it off.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceFetchDiagramResultAction(WorkflowSequenceState state,
        WorkflowCanvasActions.FetchWorkflowResultAction action) =>
        action.WorkflowSequenceState with { IsLoading = true, IsCriticalErrorOccured = false };
    
    [ReducerMethod(typeof(WorkflowCanvasActions.DiagramInitializationFinishedAction))]
    public static WorkflowSequenceState ReduceFetchDiagramResultAction(WorkflowSequenceState state) =>
        state with { IsLoading = false, IsCriticalErrorOccured = false };

    [ReducerMethod]
    public static WorkflowSequenceState ReduceUpdateWorkflowExecutingStatusAction(WorkflowSequenceState state,
        WorkflowCanvasActions.UpdateWorkflowExecutingStatusAction action) =>
        state with { WorkflowStatus = action.Status, IsCriticalErrorOccured = false };

    /// <summary>
    /// Saving clears HasChanges and the error flag. The create reducer below clears only HasChanges
    /// and leaves IsCriticalErrorOccured unchanged.
    /// </summary>
    [ReducerMethod(typeof(WorkflowCanvasActions.UpdateWorkflowAction))]
    public static WorkflowSequenceState ReduceUpdateWorkflowAction(WorkflowSequenceState state) =>
        state with
        {
            HasChanges = false,
            IsCriticalErrorOccured = false
        };

    [ReducerMethod(typeof(WorkflowCanvasActions.CreateWorkflowAction))]
    public static WorkflowSequenceState ReduceCreateWorkflowAction(WorkflowSequenceState state) =>
        state with
        {
            HasChanges = false
        };
}
