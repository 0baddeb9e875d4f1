namespace EVVIVIO.Master.Workflows.Contracts.Models;

public enum WorkflowStatuses
{
    None,
    New,
    Created,
    Draft,
    Ready,
    InProcess,
    InProgress,
    Executing,
    Running,
    Paused,
    Completed,
    Succeeded,
    Success,
    Failed,
    Failure,
    Fatal,
    Stopped,
    LimitReached,
}
