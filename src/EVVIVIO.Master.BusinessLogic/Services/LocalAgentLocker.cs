using System.Collections.Concurrent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Agent locks of a single node, kept in process memory.
/// </summary>
public class LocalAgentLocker : IAgentLocker
{
    private readonly ConcurrentDictionary<long, byte> _locked = new();

    public IReadOnlyCollection<long> GetStatus() => _locked.Keys.OrderBy(id => id).ToList();

    public bool TryLock(Agent agent) => _locked.TryAdd(agent.Id, 0);

    public bool ManualRelease(Agent agent) => _locked.TryRemove(agent.Id, out _);
}
