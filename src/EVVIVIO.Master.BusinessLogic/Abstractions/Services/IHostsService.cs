using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Helpers;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Hosts and their connections to the host hub.
/// </summary>
public interface IHostsService
{
    Task<Host?> GetHostById(long id);

    Task<Host?> GetHostByKeyAsync(Guid key);

    Task<Host?> GetHostByAgentId(long agentId);

    /// <summary>
    /// The registered connection of the host, or null when it is not connected.
    /// </summary>
    Task<ConnectedHost?> GetConnectedHost(Host host);

    Task<bool> IsHostConnectedAsync(Host host);

    /// <summary>
    /// Registers the connection of the host hub client.
    /// </summary>
    Task AddConnectedHost(HubClientIdentifier hostIdentifier);

    Task RemoveConnectedHost(long hostId);

    Task UpdateConnectedHostPingAsync(ConnectedHost connectedHost);

    Task<ConnectedHost?> UpdateConnectedHostVersionAsync(Host host, string hostVersion);

    /// <summary>
    /// Tells subscribed browsers the host's connection state (null: disconnected).
    /// </summary>
    Task NotifyHostStatusChangedAsync(Host host, ConnectedHost? connectedHost);
}
