using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Cache;

/// <summary>
/// Permissions of each user, cached by user id.
/// </summary>
public class MasterUserCacheService : IMasterUserCacheService
{
    private readonly IMemoryCacheService<MasterUserCache> _cache;

    public MasterUserCacheService(IMemoryCacheService<MasterUserCache> cache)
    {
        _cache = cache;
    }

    public Task<MasterUserCache> GetOrCreateAsync(string userId) => throw new NotImplementedException();

    public Task UpdateAsync(Guid userId) => throw new NotImplementedException();

    public Task UpdateAsync(IEnumerable<Guid> userIds) => throw new NotImplementedException();

    public void Remove(string? userId)
    {
        if (userId != null)
        {
            _cache.RemoveAsync(userId).GetAwaiter().GetResult();
        }
    }

    public Task<CancellationTokenSource?> TryToAddWorkflowCancellationTokenAsync(long workflowSchemaId) => throw new NotImplementedException();

    public void RemoveWorkflowCancellationToken(long workflowSchemaId) => throw new NotImplementedException();
}
