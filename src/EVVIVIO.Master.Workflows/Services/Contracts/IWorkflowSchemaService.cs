using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace EVVIVIO.Master.Workflows.Services.Contracts;

public interface IWorkflowSchemaService
{
    Task<bool> CheckIfExistsAsync(long id);

    Task<WorkflowSchemaBaseInfo> GetBaseInfoByIdAsync(long id);

    Task<WorkflowSchemaBaseInfo> GetByIdAsync(long id);

    Task<long> CreateEmptyAsync(string name, string description);

    Task<IReadOnlyList<WorkflowListItem>> ListAsync();

    Task DeleteAsync(long id);
}
