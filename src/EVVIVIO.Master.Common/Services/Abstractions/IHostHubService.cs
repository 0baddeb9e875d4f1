namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Sends commands to connected hosts (the services that start agents).
/// </summary>
public interface IHostHubService
{
    Task StartAgentAsync(string hostName, Guid agentKey);

    Task StopAgentAsync(string hostName, Guid agentKey);
}
