using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace EVVIVIO.Master.Workflows.Services;

public class WorkflowService : IWorkflowService
{
    private readonly ActivityRegistry _registry;

    public WorkflowService(ActivityRegistry registry)
    {
        _registry = registry;
    }

    /// <summary>
    /// Adds the custom activities (robots, data queues, HTTP, mail) to those the engine runs and lists.
    /// </summary>
    public void RegisterCustomActivities() => _registry.RegisterCustom();
}
