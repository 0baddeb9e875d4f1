namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Sends commands to connected agents.
/// </summary>
public interface IAgentHubService
{
    Task DisconnectAsync(string agentName);
}
