/*
 * Reducers that build new workflow form states. Fetch and metadata results replace the whole state
 * with the one carried by the action and override only the fields they set. The settings modal
 * reducers switch the three display fields together. The error and status-line reducers adjust the
 * status line flags.
 */
using Fluxor;

namespace Master.Store.WorkflowFormUseCase;

public static class WorkflowFormReducers
{
    [ReducerMethod]
    public static WorkflowFormState ReduceFetchNewWorkflowResultAction(WorkflowFormState state, WorkflowFormActions.FetchNewWorkflowResultAction action)
    {
        // The current state is discarded and the fetched one is shown as an open modal straight
        // away.
        return action.State with
        {
            ModalClass = "show",
            ModalDisplay = "block;",
            ShowBackdrop = true,
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceFetchWorkflowResultAction(WorkflowFormState state, WorkflowFormActions.FetchWorkflowResultAction action)
    {
        // The action's state wins, including its modal fields, and any earlier critical error is
        // cleared.
        return action.State with
        {
            CriticalErrorOccurred = false,
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceUpdateWorkflowMetadataAction(WorkflowFormState state, WorkflowFormActions.UpdateWorkflowMetadataAction action)
    {
        return action.State with
        {
            CriticalErrorOccurred = false,
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceShowSettingsModalAction(WorkflowFormState state, WorkflowFormActions.ShowSettingsModal action)
    {
        // ModalClass, ModalDisplay and ShowBackdrop are kept in step; the display value keeps the
        // trailing semicolon used by the constructor defaults.
        return state with
        {
            ModalClass = "show",
            ModalDisplay = "block;",
            ShowBackdrop = true
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceCloseSettingsModal(WorkflowFormState state, WorkflowFormActions.CloseSettingsModal action)
    {
        return state with
        {
            ModalClass = "",
            ModalDisplay = "none;",
            ShowBackdrop = false
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceToggleStatusLineAction(WorkflowFormState state, WorkflowFormActions.ToggleStatusLineAction action)
    {
        return state with
        {
            ExpandedStatusLine = !state.ExpandedStatusLine
        };
    }

    [ReducerMethod]
    public static WorkflowFormState ReduceCriricalErrorAction(WorkflowFormState state, WorkflowFormActions.CriticalErrorAction action)
    {
        // Forces the status line open whatever its previous value, unlike the toggle above, which
        // would close an open line.
        return state with
        {
            ExpandedStatusLine = true,
            CriticalErrorOccurred = true
        };
    }
}
