/*
 * Nested action records for the workflow form store. Three carry a whole WorkflowFormState, while
 * the settings modal action carries individual fields.
 */
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

namespace Master.Store.WorkflowFormUseCase;

public static class WorkflowFormActions
{
    public record FetchNewWorkflowResultAction(WorkflowFormState State);

    public record FetchWorkflowResultAction(WorkflowFormState State);

    public record UpdateWorkflowMetadataAction(WorkflowFormState State);
    /// <summary>
    /// Id is nullable, so this action can be raised without a known workflow id.
    /// </summary>
    public record RunWorkflowByIdAction(long? Id);

    /// <summary>
    /// Every field, including the parameter list, is nullable.
    /// </summary>
    public record ShowSettingsModal(
        string? SchemaName,
        string? SchemaDescription,
        long? AccessGroupId,
        List<WorkflowParameterState>? Parameters);

    /// <summary>
    /// Body-less records compare by type alone, so any two instances are equal.
    /// </summary>
    public record CloseSettingsModal;
    public record ModalSubmitAction;
    public record ToggleStatusLineAction;
    public record CriticalErrorAction;
}
