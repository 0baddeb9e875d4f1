using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using Microsoft.Extensions.Caching.Memory;

namespace EVVIVIO.Master.BusinessLogic.Cache;

/// <summary>
/// Cache of a single node, in process memory. Keys are prefixed with the type's name, so caches of
/// different types do not meet.
/// </summary>
public class MemoryCacheService<T> : IMemoryCacheService<T>
{
    private readonly IMemoryCache _cache;

    public MemoryCacheService(IMemoryCache cache)
    {
        _cache = cache;
    }

    public Task<T?> GetAsync(string key) =>
        Task.FromResult(_cache.TryGetValue(FullKey(key), out T? value) ? value : default);

    public Task SetAsync(string key, T value, TimeSpan? expiration = null)
    {
        var options = new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = expiration };
        _cache.Set(FullKey(key), value, options);
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key)
    {
        _cache.Remove(FullKey(key));
        return Task.CompletedTask;
    }

    private static string FullKey(string key) => $"{typeof(T).FullName}:{key}";
}
