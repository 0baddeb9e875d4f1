using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Cache;

public interface IMasterUserCacheService
{
    Task<MasterUserCache> GetOrCreateAsync(string userId);

    Task UpdateAsync(Guid userId);

    Task UpdateAsync(IEnumerable<Guid> userIds);

    void Remove(string? userId);

    /// <summary>
    /// Null when the workflow already has a cancellation token, i.e. it is running.
    /// </summary>
    Task<CancellationTokenSource?> TryToAddWorkflowCancellationTokenAsync(long workflowSchemaId);

    void RemoveWorkflowCancellationToken(long workflowSchemaId);

    /// <summary>
    /// Cancels the workflow's token, if it has one; false when it has none (it does not run).
    /// </summary>
    bool CancelWorkflow(long workflowSchemaId);
}
