using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using StackExchange.Redis;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Agent locks shared by the nodes of a cluster: one Redis set of the locked agent ids.
/// </summary>
public class RedisAgentLocker : IAgentLocker
{
    private const string Key = "agent:locks";

    private readonly IDatabase _database;

    public RedisAgentLocker(IConnectionMultiplexer multiplexer)
    {
        _database = multiplexer.GetDatabase();
    }

    public IReadOnlyCollection<long> GetStatus() =>
        _database.SetMembers(Key).Select(v => (long)v).OrderBy(id => id).ToList();

    public bool TryLock(Agent agent) => _database.SetAdd(Key, agent.Id);

    public bool ManualRelease(Agent agent) => _database.SetRemove(Key, agent.Id);
}
