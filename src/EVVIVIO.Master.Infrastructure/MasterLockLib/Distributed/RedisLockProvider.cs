using EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces;
using StackExchange.Redis;

namespace EVVIVIO.Master.Infrastructure.MasterLockLib.Distributed;

/// <summary>
/// Named locks shared by the nodes of a cluster: a Redis key taken with a unique token. A lock
/// left by a node that died expires after <see cref="Expiry"/>.
/// </summary>
public class RedisLockProvider : IMasterLockProvider
{
    private static readonly TimeSpan Expiry = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);
    private readonly IConnectionMultiplexer _connection;

    public RedisLockProvider(IConnectionMultiplexer connection)
    {
        _connection = connection;
    }

    public IMasterLock CreateLock(string name) => new RedisLock(_connection.GetDatabase(), "MasterLock_" + name);

    private sealed class RedisLock(IDatabase database, string key) : IMasterLock
    {
        public IDisposable Lock()
        {
            var token = Guid.NewGuid().ToString("N");
            while (!database.LockTake(key, token, Expiry))
            {
                Thread.Sleep(RetryDelay);
            }
            return new Releaser(database, key, token);
        }
    }

    private sealed class Releaser(IDatabase database, string key, string token) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                database.LockRelease(key, token);
            }
        }
    }
}
