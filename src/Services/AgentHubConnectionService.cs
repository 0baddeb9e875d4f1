/*
 * Stores one connection id per key in a concurrent dictionary. A later registration for the same
 * key replaces the earlier id.
 */
using System.Collections.Concurrent;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Services
{
    public class AgentHubConnectionService<T> : IAgentHubConnectionService<T>
    {
        private readonly ConcurrentDictionary<T, string> _connections = new ConcurrentDictionary<T, string>();

        public int Count => _connections.Count;

        public void AddOrUpdate(T key, string connectionId)
        {
            _connections.AddOrUpdate(key, connectionId, (a, oldConnectionId) => connectionId);
        }

        public string GetConnection(T key)
        {
            if(_connections.TryGetValue(key, out string? connectionId))
                return connectionId;

            // An unknown key yields an empty string rather than null, so callers should test for
            // empty.
            return string.Empty;
        }

        public void Remove(T key)
        {
            _connections.TryRemove(key, out string? value);
        }
    }
}
