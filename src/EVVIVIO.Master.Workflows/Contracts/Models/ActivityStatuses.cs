namespace EVVIVIO.Master.Workflows.Contracts.Models;

public enum ActivityStatuses
{
    Unknown,
    Ready,
    InProgress,
    Blocked,
    Failed,
    Succeeded,
    Success,
}
