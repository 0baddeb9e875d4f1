namespace EVVIVIO.Master.BusinessLogic.Abstractions.Cache;

/// <summary>
/// Cache of <typeparamref name="T"/> values by key, in process memory or shared by the nodes of a
/// cluster.
/// </summary>
public interface IMemoryCacheService<T>
{
    /// <summary>
    /// Default when the key is absent or expired.
    /// </summary>
    Task<T?> GetAsync(string key);

    /// <summary>
    /// Stores the value; without <paramref name="expiration"/> it stays until removed.
    /// </summary>
    Task SetAsync(string key, T value, TimeSpan? expiration = null);

    Task RemoveAsync(string key);
}
