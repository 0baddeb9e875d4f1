/*
 * Maps a key of type T to one hub connection id, stored as a Redis string under
 * "agent:hubConnection:" plus key.ToString(). A later AddOrUpdate overwrites the earlier id.
 */
using EVVIVIO.Master.Common.Services.Abstractions;

using StackExchange.Redis;

namespace Master.Services
{
    public class RedisAgentHubConnectionService<T> : IAgentHubConnectionService<T>
    {
        private readonly IDatabase _dataBase;
        private readonly string _keyPrefix = "agent:hubConnection:";

        public RedisAgentHubConnectionService(IConnectionMultiplexer multiplexer)
        {
            _dataBase = multiplexer.GetDatabase();
        }

        public void AddOrUpdate(T key, string connectionId)
        {
            var _key = CreateRedisKey(key);
            _dataBase.StringSet(_key, connectionId);
        }

        public string GetConnection(T key)
        {
            var _key = CreateRedisKey(key);
            var connection = _dataBase.StringGet(_key);

            // A missing key yields an empty string, not null.
            return connection.HasValue ? connection.ToString() : string.Empty;
        }

        public void Remove(T key)
        {
            var _key = CreateRedisKey(key);
            _dataBase.KeyDelete(_key);
        }

        private string CreateRedisKey(T key) => _keyPrefix + key.ToString();
    }
}
