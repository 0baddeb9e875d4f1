namespace EVVIVIO.Master.Workflows.Services.Contracts;

public interface IWorkflowService
{
    /// <summary>
    /// Makes the custom activities known before their definitions are listed.
    /// </summary>
    void RegisterCustomActivities();
}
