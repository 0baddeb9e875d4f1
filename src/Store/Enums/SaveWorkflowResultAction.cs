namespace Master.Store.Enums;

/// <summary>
/// How a save of the workflow ended. Success must stay 0: the store reads a non-zero result as
/// changes still unsaved.
/// </summary>
public enum SaveWorkflowResultAction
{
    Success = 0,
    NotRightsForUpdateOrCreate,
    WorkflowInProgress,
    WorkflowBuildingException
}
