/*
 * Tracks host connections in the host records. Connecting stores the hub connection id and a ping
 * time, disconnecting clears the connection id, and pings and version reports update the record
 * inside a transaction. A host counts as connected exactly when its stored ConnectionId is not
 * null, and ConnectedHost is a snapshot built from that record. Status changes are pushed to the
 * data event hub.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Hosts as the host hub sees them. The connection state lives on the host record (its hub
/// connection, reported version and last ping), so every server node sees it.
/// </summary>
public class HostsService : IHostsService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IDataEventHubService _dataEventHubService;

    public HostsService(IMasterDatabaseFactory database, IDataEventHubService dataEventHubService)
    {
        _database = database;
        _dataEventHubService = dataEventHubService;
    }

    public Task<Host?> GetHostById(long id) => _database.GetByIdAsync<Host>(id);

    public Task<Host?> GetHostByKeyAsync(Guid key) => _database.QuerySingleAsync<Host>(q => q.FirstOrDefaultAsync(h => h.Key == key));

    public Task<Host?> GetHostByAgentId(long agentId) =>
        _database.QuerySingleAsync<Agent, Host?>(q => q.Where(a => a.Id == agentId).Select(a => a.Host).FirstOrDefaultAsync());

    /// <summary>
    /// Rereads the host by id, so an out-of-date Host instance still gives the current connection
    /// state; an unknown id yields null.
    /// </summary>
    public async Task<ConnectedHost?> GetConnectedHost(Host host) => ToConnected(await GetHostById(host.Id));

    public async Task<bool> IsHostConnectedAsync(Host host) => await GetConnectedHost(host) != null;

    public async Task AddConnectedHost(HubClientIdentifier hostIdentifier)
    {
        // An identifier without a host id is rejected before the database is touched.
        var hostId = hostIdentifier.Id ?? throw new ArgumentException("The hub caller carries no host id.", nameof(hostIdentifier));
        await ChangeAsync(hostId, host =>
        {
            host.ConnectionId = hostIdentifier.ConnectionId;
            host.LastPing = DateTime.UtcNow;
        });
    }

    public Task RemoveConnectedHost(long hostId) => ChangeAsync(hostId, host => host.ConnectionId = null);

    /// <summary>
    /// One timestamp is written both to the record and to the caller's ConnectedHost.
    /// </summary>
    public Task UpdateConnectedHostPingAsync(ConnectedHost connectedHost) =>
        ChangeAsync(connectedHost.HostId, host => host.LastPing = connectedHost.LastPing = DateTime.UtcNow);

    /// <summary>
    /// The record changed inside the transaction is captured and turned into the result. The
    /// caller's Host gets the new version too, so NotifyHostStatusChangedAsync reports it.
    /// </summary>
    public async Task<ConnectedHost?> UpdateConnectedHostVersionAsync(Host host, string hostVersion)
    {
        Host? changed = null;
        await ChangeAsync(host.Id, stored =>
        {
            stored.Version = hostVersion;
            changed = stored;
        });
        host.Version = hostVersion;
        return ToConnected(changed);
    }

    /// <summary>
    /// The version sent prefers the connected snapshot, then the host, then an empty string.
    /// </summary>
    public Task NotifyHostStatusChangedAsync(Host host, ConnectedHost? connectedHost) =>
        _dataEventHubService.HostStatusUpdateAsync(host.Name, host.Id, connectedHost != null, connectedHost?.Version ?? host.Version ?? string.Empty);

    private Task ChangeAsync(long hostId, Action<Host> change) => _database.RunInTransactionAsync(async db =>
    {
        var host = await db.FindAsync<Host>(h => h.Id == hostId) ?? throw new ItemNotFoundException($"Host {hostId} not found");
        change(host);
        await db.CommitAsync();
    });

    /// <summary>
    /// A host without a connection id yields null, and a missing LastPing becomes
    /// DateTime.MinValue.
    /// </summary>
    private static ConnectedHost? ToConnected(Host? host) =>
        host?.ConnectionId == null
            ? null
            : new ConnectedHost { HostId = host.Id, ConnectionId = host.ConnectionId, Version = host.Version, LastPing = host.LastPing ?? DateTime.MinValue };
}
