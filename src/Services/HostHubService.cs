using Master.Hubs;
using Microsoft.AspNetCore.SignalR;
using EVVIVIO.Master.Common.Services.Abstractions;
using System;
using System.Threading.Tasks;

namespace Master.Services;

/// <summary>
/// Sends agent start and stop commands to every connection of the user named hostName over the
/// HostHub SignalR hub, identifying the agent by its Guid key; no reply is awaited.
/// </summary>
public class HostHubService : IHostHubService
{
    private readonly IHubContext<HostHub> _hubContext;

    public HostHubService(IHubContext<HostHub> hubContext)
    {
        _hubContext = hubContext;
    }

    public async Task StartAgentAsync(string hostName, Guid agentKey)
    { 
        await _hubContext.Clients.User(hostName)
            .SendAsync("StartAgent", agentKey);
    }

    public async Task StopAgentAsync(string hostName, Guid agentKey)
    { 
        await _hubContext.Clients.User(hostName)
            .SendAsync("StopAgent", agentKey);
    }
}
