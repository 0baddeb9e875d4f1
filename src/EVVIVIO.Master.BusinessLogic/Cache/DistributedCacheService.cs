using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using Microsoft.Extensions.Caching.Distributed;

namespace EVVIVIO.Master.BusinessLogic.Cache;

/// <summary>
/// Cache shared by the nodes of a cluster, in the distributed cache (Redis), values stored as JSON.
/// Keys are prefixed with the type's name, so caches of different types do not meet.
/// </summary>
public class DistributedCacheService<T> : IMemoryCacheService<T>
{
    private readonly IDistributedCache _cache;

    public DistributedCacheService(IDistributedCache cache)
    {
        _cache = cache;
    }

    public async Task<T?> GetAsync(string key)
    {
        var bytes = await _cache.GetAsync(FullKey(key));
        return bytes == null ? default : JsonSerializer.Deserialize<T>(bytes);
    }

    public Task SetAsync(string key, T value, TimeSpan? expiration = null) =>
        _cache.SetAsync(FullKey(key), JsonSerializer.SerializeToUtf8Bytes(value),
            new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = expiration });

    public Task RemoveAsync(string key) => _cache.RemoveAsync(FullKey(key));

    private static string FullKey(string key) => $"{typeof(T).FullName}:{key}";
}
