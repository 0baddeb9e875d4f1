using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

namespace EVVIVIO.Master.Workflows.Services.Contracts;

public interface IWorkflowSchemaService
{
    Task<bool> CheckIfExistsAsync(long id);

    Task<WorkflowSchemaBaseInfo> GetBaseInfoByIdAsync(long id);

    Task<WorkflowSchemaBaseInfo> GetByIdAsync(long id);

    Task<long> CreateEmptyAsync(string name, string description);

    /// <summary>
    /// Creates the schema and returns its id; an activity without a unique name becomes the Start activity.
    /// </summary>
    Task<long> CreateAsync(WorkflowSchemaModelCreate model);

    Task<IReadOnlyList<WorkflowListItem>> ListAsync();

    Task DeleteAsync(long id);
}
