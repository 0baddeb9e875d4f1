/*
 * Caches the result of an async factory in IMemoryCache under a string key. Each entry stores a
 * tuple of the factory, the value and the lifetime, so the entry can rebuild itself. With repeat
 * on, a timer-driven token expires the entry, and the eviction callback reruns the factory and
 * stores the result again. If the factory fails, the callback keeps the previous value for 15
 * seconds and then tries again. A zero lifetime means five minutes.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;

namespace Master.Services
{
    public class MemoryCacheService<T>
    {
        private IMemoryCache _memoryCache;

        public MemoryCacheService(
            IMemoryCache memoryCache
            )
        {
            _memoryCache = memoryCache;
        }

        public async Task<T> GetCacheOrAddNewAsync(string key, Func<Task<T>> func, TimeSpan lifeTime = new TimeSpan(), bool repeat = true)
        {
            // A hit requires an entry of this exact tuple type with a non-null value; anything
            // else falls through to call func.
            if (_memoryCache.TryGetValue(key, out (Func<Task<T>> func, T? value, TimeSpan lifeTime) existingData)
                && existingData.value != null)
            {
                return existingData.value;
            }

            try
            {
                var cacheEntryOptions = GetCacheOptions(lifeTime, repeat);

                T? newItem;
                (Func<Task<T>> func, T value, TimeSpan lifeTime) newData;

                // A null result is not cached, so the next call for this key invokes func again.
                if ((newItem = await func()) == null)
                    return default(T);

                newData = (func, newItem, lifeTime);
                // The tuple stored here is what EvictionCallback casts back, so its shape must
                // match on both sides.
                _memoryCache.Set(key, (func, newItem, lifeTime), cacheEntryOptions);
                return newItem!;
            }
            catch
            {
                // Any exception from func is swallowed: nothing is cached and default(T) is
                // returned.
                return default(T);
            }
       
        }

        private MemoryCacheEntryOptions GetCacheOptions(TimeSpan lifeTime = new TimeSpan(), bool repeat = true)
        {
            // The default parameter value is a zero TimeSpan, which is replaced by five minutes
            // here.
            if (lifeTime == new TimeSpan())
            {
                lifeTime = TimeSpan.FromMinutes(5);
            }
            // The source cancels itself after lifeTime. Its change token makes the cache evict the
            // entry when the timer fires, not only when the entry is next accessed.
            CancellationTokenSource cacheTokenSource = new CancellationTokenSource(lifeTime);
            var cacheEntryOptions = new MemoryCacheEntryOptions().SetPriority(CacheItemPriority.Normal).SetAbsoluteExpiration(lifeTime);
            // Without repeat the entry has only absolute expiration, disappears when it expires,
            // and is never reloaded.
            if (repeat)
            {
                cacheEntryOptions.AddExpirationToken(new CancellationChangeToken(cacheTokenSource.Token));
                cacheEntryOptions.RegisterPostEvictionCallback(EvictionCallback, lifeTime);
            }
            return cacheEntryOptions;
        }

        private void EvictionCallback(object key, object value, EvictionReason reason, object state)
        {
            // Replaced happens when Set overwrites an entry, including the Set at the end of this
            // callback. Skipping it, along with explicit removals, keeps the callback from
            // reloading in a loop; expiry and capacity evictions do reload.
            if (reason == EvictionReason.Replaced)
                return;
            if (reason == EvictionReason.Removed)
                return;
            MemoryCacheEntryOptions cacheEntryOptions = null;
            // value is the tuple stored by GetCacheOrAddNewAsync or by an earlier run of this
            // callback.
            var existingData = ((Func<Task<T>> func, T? value, TimeSpan lifeTime))value;
            T? newItem;
            try
            {
                // .Result blocks the eviction thread until the factory finishes; a faulted task
                // throws and falls into the catch.
                newItem = existingData.func().Result;
                cacheEntryOptions = GetCacheOptions(existingData.lifeTime);
            }
            catch
            {
                newItem = existingData.value;
                // On failure the previous value stays cached with a 15-second lifetime, and
                // because repeat defaults to true, the reload is retried when that lifetime ends.
                cacheEntryOptions = GetCacheOptions(TimeSpan.FromSeconds(15));
            }
            (Func<Task<T>> func, T value, TimeSpan lifeTime) newData = (existingData.func, newItem, existingData.lifeTime);
            // After a successful reload the new entry keeps its original lifetime and its reload
            // callback.
            _memoryCache.Set(key.ToString(), newData, cacheEntryOptions);
        }
    }
}
