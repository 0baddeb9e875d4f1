using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Reads, saves, runs and stops workflows as the designer sees them.
/// </summary>
public interface IWorkflowListService
{
    Task<WorkflowModelEdit> GetByIdAsync(long id);

    Task<long?> CreateAsync(WorkflowModelNew model);

    Task<long?> UpdateAsync(WorkflowModelEdit model);

    Task<List<ActivityDefinition>> ListActivityDefinitionsAsync();

    /// <summary>
    /// Id and name of every workflow the user sees, or of those of the given access group.
    /// </summary>
    Task<List<IdTitlePair>> ListAllWorkflowsAsync(long? accessGroupId = null);

    Task RunWorkflowAsync(long id, WorkflowStartTypes startType, List<ActivityParameter> parameters, CancellationToken cancellationToken);

    Task StopWorkflowAsync(long id, bool force);
}
