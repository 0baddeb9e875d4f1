namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Map from a hub client key (agent id) to its current SignalR connection id.
/// </summary>
public interface IAgentHubConnectionService<T>
{
    void AddOrUpdate(T key, string connectionId);

    /// <summary>
    /// The connection id of the key, or an empty string when it has none.
    /// </summary>
    string GetConnection(T key);

    void Remove(T key);
}
