namespace EVVIVIO.Master.Workflows.Services.Contracts;

public interface IWorkflowResourcesCleaner
{
    /// <summary>
    /// Ends the runs that a previous start of the server left running: they are marked stopped.
    /// </summary>
    Task CleanAsync();
}
