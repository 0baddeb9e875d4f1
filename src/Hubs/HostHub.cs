/*
 * SignalR hub for host machines, authenticated by bearer token under the HubTargetToken policy.
 * Every method finds its host through the id that HubClientIdentifier reads from the connection
 * context. The connect, disconnect and HeartBeat methods keep a connected-host record per host
 * through the hosts service and publish each change with NotifyHostStatusChangedAsync. Agent
 * methods look agents up only within the calling host, either by a Guid key or by credential name.
 * Any failure while resolving the host id or parsing a key is thrown back to the calling client.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using EVVIVIO.Master.Common.Models.Enums;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;
using EVVIVIO.RPA.Contracts.SignalR.Hubs;
using EVVIVIO.RPA.Contracts.SignalR.Model;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure;
using Master.Extensions;
using Master.Models.HostHubModels;

namespace Master.Hubs;

/// <summary>
/// implementace hostHubu pro komunikaci serveru a klientů.
/// </summary>
[Authorize(AuthenticationSchemes = "Bearer", Policy = "HubTargetToken")]
public class HostHub : Hub, IHostHub
{
    private readonly ILogger<HostHub> _logger;
    private readonly IAgentsService _agentsService;
    private readonly IAgentHubService _agentHubService;
    private readonly IAgentConnectionsService _agentConnectionsService;
    private readonly IWorkItemResourcesManager _workItemResourcesManager;
    private readonly IAuditService _auditService;
    private readonly IHostsService _hostsService;
    private readonly IEncryptionService _encryptionService;
    private readonly IMasterPreferencesService _masterPreferencesService;
    private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
    private readonly IHostHubService _hostHubService;
    private readonly IHostInfoStorageService _hostInfoStorageService;

    public HostHub(IAgentsService agentsService, IAgentHubService agentHubService, IAgentConnectionsService agentConnectionsService, IWorkItemResourcesManager workItemResourcesManager, IAuditService auditService, ILogger<HostHub> logger, IHostsService hostService, IEncryptionService encryptionService, IMasterPreferencesService masterPreferencesService, IHostInfoStorageService hostInfoStorageService, IAgentHubConnectionService<long> agentHubConnectionService, IHostHubService hostHubService)
    {
        _agentsService = agentsService;
        _agentHubService = agentHubService;
        _agentConnectionsService = agentConnectionsService;
        _workItemResourcesManager = workItemResourcesManager;
        _auditService = auditService;
        _logger = logger;
        _hostsService = hostService;
        _encryptionService = encryptionService;
        _masterPreferencesService = masterPreferencesService;
        _hostInfoStorageService = hostInfoStorageService;
        _agentHubConnectionService = agentHubConnectionService;
        _hostHubService = hostHubService;
    }

    /// <summary>
    /// Oznamuje rootu, že se připojil k hubu.
    /// </summary>
    public override async Task OnConnectedAsync()
    {
        var host = await GetHost();
        var hostId = this.GetHostId();
        
        // An unknown host is logged and the method returns before the status notification and
        // before base.OnConnectedAsync. Nothing here aborts the connection.
        if (host is null)
        {
            _logger.LogError(new Exception(), "HostHub connection error.Host not found.");
            return;
        }

        // An existing record means the host was already registered, so only its ping time is
        // refreshed and no Connected audit entry is written.
        var connectedHost = await _hostsService.GetConnectedHost(host);
            
        if (connectedHost is null)
        {
            // Failures while adding the record or writing the audit entry are logged and
            // swallowed, so the status notification below still runs.
            try
            {
                await _hostsService.AddConnectedHost(hostId);
                await _auditService.AddAuditRecord(host.Name, LoggableAction.Connected, Sections.AgentRunners, null, null, null, IpAddressHelper.GetFromSignalR(Context));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "HostHub connection error");
            }
        }
        else
        {
            await _hostsService.UpdateConnectedHostPingAsync(connectedHost);
        }

        // connectedHost is read again on a first connect, so the notification receives the state
        // after AddConnectedHost ran.
        connectedHost ??= await _hostsService.GetConnectedHost(host);
        await _hostsService.NotifyHostStatusChangedAsync(host, connectedHost);
        await base.OnConnectedAsync();
    }
        
    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var host = await GetHost();
        // The record is removed and the status is published with a null connected host before the
        // Disconnected audit entry is written.
        await ProcessHostDisconnect(host, exception);
        await _auditService.AddAuditRecord(host.Name, LoggableAction.Disconnected, Sections.AgentRunners, null, null, null, IpAddressHelper.GetFromSignalR(Context));
        await base.OnDisconnectedAsync(exception);

    }

    /// <summary>
    /// Unlike the other methods, this uses the Host passed in rather than the one resolved from the
    /// connection. It runs the disconnect processing only when the hosts service reports the host
    /// as not connected.
    /// </summary>
    public async Task CheckReconnection(Host host, Exception? exception)
    {
        var isHostConnected = await _hostsService.IsHostConnectedAsync(host);

        if (!isHostConnected)
        {
            await ProcessHostDisconnect(host, exception);
        }
    }

    [HubMethodName("AgentCrashed")]
    public async Task AgentCrashedAsync(string hostId, string userName)
    {
        _logger.LogInformation("Host ({hostId}) request disconect for crashed agent.", hostId);
        // The hostId argument must parse as an int equal to the caller's own id, so for a
        // connection with id 12 the value "12" proceeds and "13" returns silently. A host
        // therefore can only disconnect agents under its own id.
        if (string.IsNullOrEmpty(userName) || !int.TryParse(hostId, out var id) || id != GetHostId().Id.Value)
        {
            return;
        }
        var agent = await _agentsService.GetAgentByCredentialNameAndHostIdAsync(userName, id);
        if (agent is not null)
        {
            await _agentHubService.DisconnectAsync(agent.ClientId);
        }
    }

    #region private methods

    private async Task ProcessHostDisconnect(Host host, Exception? ex)
    {
        await _hostsService.RemoveConnectedHost(host.Id);

        await _hostsService.NotifyHostStatusChangedAsync(host, null);
    }

    #endregion

    #region destructive heatbeat

    /// <summary>
    /// If a connected-host record exists, only its ping time is refreshed. If the record is missing
    /// while the connection is still open, the full OnConnectedAsync logic runs again to recreate
    /// it and notify.
    /// </summary>
    public async Task HeartBeat(object param1, object param2)
    {
        var host = await GetHost();
        var connectedHost = await _hostsService.GetConnectedHost(host);

        if (connectedHost is not null)
        {
            try
            {
                // A failed ping write is logged as a warning and the method still returns, so it
                // never falls through to the reconnect path.
                await _hostsService.UpdateConnectedHostPingAsync(connectedHost);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Host HeartBeat. Cannot write ping time");
            }

            return;
        }
        try
        {
            await OnConnectedAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Host HeartBeat. OnConnectedAsyncError.");
        }

    }

    #endregion

    #region agents methods

    /// <summary>
    /// The key must be a Guid. Non-credential agents get only their Key. For credential agents, the
    /// login, the password decrypted by the encryption service, and the screen size are added.
    /// </summary>
    public async Task<AgentInfo> GetAgentInfo(string key)
    {
        var parsedKey = ParseAgentKey(key);
        var agent = await _agentsService.GetAgentByKeyAndHostIdAsync(GetHostId().Id.Value, parsedKey);

        var result = new AgentInfo
        {
            Key = agent.Key
        };

        if (!agent.Detailed.WithCredential)
        {
            return result;
        }

        result.Login = agent.Detailed.Login;
        result.Password = await _encryptionService.DecryptValue(agent.Detailed.Password);
        result.ScreenWidth = agent.Detailed.ScreenWidth;
        result.ScreenHeight = agent.Detailed.ScreenHeight;

        return result;
    }

    /// <summary>
    /// Throws KeyNotFoundException when the caller's host is unknown. Otherwise it resets the
    /// agent, stops it through the host hub service unless the feature flag says to skip that, and
    /// audits the failure with the agent's name.
    /// </summary>
    public async Task AgentStartFailed(string key)
    {
        var host = await GetHost();
        if (host is null)
        {
            throw new KeyNotFoundException();
        }

        var parsedKey = ParseAgentKey(key);
        var agent = await _agentsService.GetAgentByKeyAndHostIdAsync(host.Id, parsedKey);
        await _agentConnectionsService.ResetAgentAsync(agent);

        if (!MasterFeatureManager.SkipStoppingAgentOnStartFailed())
        {
            await _hostHubService.StopAgentAsync(host.Id.ToString(), agent.Key);
        }

        await _auditService.AddAuditRecord(host.Name, LoggableAction.StartAgentFailed, Sections.AgentRunners, null, "Agent: " + agent.Name, null, IpAddressHelper.GetFromSignalR(Context));
    }

    #endregion
    #region host methods
    /// <summary>
    /// With agentId, the agent is found by its Guid key within the caller's host. Without it,
    /// hostId must match the caller's id, as in AgentCrashed, and the agent is found by credential
    /// name. Any agent found this way is reset.
    /// </summary>
    [HubMethodName("HostNotify")]
    public async Task HostNotifyAsync(Exception ex, string hostId, string userName, string agentId = null)
    {
        if (agentId != null)
        {
            var parsedKey = ParseAgentKey(agentId);

            var agent = await _agentsService.GetAgentByKeyAndHostIdAsync(GetHostId().Id.Value, parsedKey);

            await HostNotifyAsyncInternalAsync(ex, agent);
        }
        else
        {
            if (string.IsNullOrEmpty(userName) || !int.TryParse(hostId, out var id) || id != GetHostId().Id.Value)
            {
                return;
            }

            var agent = await _agentsService.GetAgentByCredentialNameAndHostIdAsync(userName, id);

            if (agent is not null)
            {
                await HostNotifyAsyncInternalAsync(ex, agent);
            }
        }
    }

    /// <summary>
    /// Turns a textual agent key into a Guid; a value such as "abc" throws ArgumentException, which
    /// the calling hub method does not catch.
    /// </summary>
    private static Guid ParseAgentKey(string key)
    {
        if (!Guid.TryParse(key, out var parsedKey))
        {
            throw new ArgumentException("The key's format is unexpected");
        }

        return parsedKey;
    }

    /// <summary>
    /// Stores the reported version on the host's connected record and publishes the updated state.
    /// The master version is returned even when the host is not found.
    /// </summary>
    [HubMethodName("Version")]
    public async Task<string> VersionAsync(string hostVersion)
    {
        var host = await GetHost();
        if (host is not null)
        {
            var connectedHost = await _hostsService.UpdateConnectedHostVersionAsync(host, hostVersion);
            await _hostsService.NotifyHostStatusChangedAsync(host, connectedHost);
        }

        return _masterPreferencesService.MasterVersion;
    }

    #endregion

    #region #region HelperMethods
    private async Task HostNotifyAsyncInternalAsync(Exception ex, Agent agent)
    {
        _logger.LogInformation(ex, "Host reset disconect for agent.");
        await _agentConnectionsService.ResetAgentAsync(agent);
    }

    /// <summary>
    /// Resolves the host entity by the connection's host id. The result may be null, and each
    /// caller handles that differently.
    /// </summary>
    private async Task<Host?> GetHost()
    {
        return await _hostsService.GetHostById(GetHostId().Id.Value);
    }

    /// <summary>
    /// The id comes from the connection context. When it has no value, ArgumentException is thrown,
    /// so every hub method that resolves the host fails on such a connection.
    /// </summary>
    private HubClientIdentifier GetHostId()
    {
        var connectionId = new HubClientIdentifier(Context);
        if (!connectionId.Id.HasValue)
        {
            throw new ArgumentException("HostId");
        }

        return connectionId;
    }

    #endregion

    #region ClientInfo

    /// <summary>
    /// Stores the client info reported by the host, then writes a ChangeLocalization audit entry
    /// whose comment is built from that info.
    /// </summary>
    public async Task UpdateHostInfoExtAsync(ClientInfo clientInfo)
    {
        var host = await GetHost();
        await _hostInfoStorageService.UpdateClientInfoAsync(host.Id, clientInfo);
        await _auditService.AddAuditRecord(host.Name,
            LoggableAction.ChangeLocalization, 
            "HostHub",
            host.Id.ToString(),
            clientInfo.GetAuditCommentString(),
            host.Name,
            "");
    }
    #endregion
}
