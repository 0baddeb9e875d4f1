namespace EVVIVIO.Master.Common.Enums.Workflow;

/// <summary>
/// Run state of a workflow schema.
/// </summary>
public enum WorkflowStatus
{
    ReproductionStarted,
}
