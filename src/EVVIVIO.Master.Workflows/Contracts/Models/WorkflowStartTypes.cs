namespace EVVIVIO.Master.Workflows.Contracts.Models;

public enum WorkflowStartTypes
{
    Manual,
    ProcessStartJob,
    SchedulerStart,
    LaunchFromMcp,
}
