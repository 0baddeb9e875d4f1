using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Reads, saves, runs and stops workflows as the designer sees them.
/// </summary>
public interface IWorkflowListService
{
    Task<WorkflowModelEdit> GetByIdAsync(long id);

    /// <summary>
    /// The workflow's name, description and access group, as <see cref="GetByIdAsync"/>.
    /// </summary>
    Task<WorkflowModelEdit> GetBaseInfoByIdAsync(long id);

    /// <summary>
    /// Whether a workflow of that id exists, is not deleted and the user sees it.
    /// </summary>
    Task<bool> CheckIfExistsAsync(long id);

    IAsyncEnumerable<WorkflowListItem> StreamAsync(WorkflowListFilter? filters, IEnumerable<ListSortingModel>? sorters);

    /// <summary>
    /// Id and schedule name of each scheduler that starts the workflow, or null when none does.
    /// </summary>
    Task<Dictionary<long, string>?> GetDependentSchedulersOfWorkflowAsync(long id);

    /// <summary>
    /// Marks the workflow deleted; a running workflow is not deleted.
    /// </summary>
    Task DeleteByIdAsync(long id);

    Task<long?> CreateAsync(WorkflowModelNew model);

    /// <summary>
    /// Creates the workflow with a diagram holding only its Start activity.
    /// </summary>
    Task<long?> CreateEmptyAsync(WorkflowModelNew model);

    Task<long?> UpdateAsync(WorkflowModelEdit model);

    Task<List<ActivityDefinition>> ListActivityDefinitionsAsync();

    /// <summary>
    /// Id and name of every workflow the user sees, or of those of the given access group.
    /// </summary>
    Task<List<IdTitlePair>> ListAllWorkflowsAsync(long? accessGroupId = null);

    /// <summary>
    /// A page of the workflows the user sees, filtered and sorted (by name by default).
    /// </summary>
    Task<ListItemsResult<WorkflowListItem>> ListAsync(WorkflowListFilter? filters, IEnumerable<ListSortingModel>? sorters, int skip = 0, int take = int.MaxValue);

    Task RunWorkflowAsync(long id, WorkflowStartTypes startType, List<ActivityParameter> parameters, CancellationToken cancellationToken);

    /// <summary>
    /// Starts a run of the workflow in the background, one run at a time.
    /// </summary>
    /// <param name="scheduled">started by a scheduler rather than by a user</param>
    Task StartAsync(long id, bool scheduled, List<ActivityParameter> parameters);

    Task StopWorkflowAsync(long id, bool force);
}
