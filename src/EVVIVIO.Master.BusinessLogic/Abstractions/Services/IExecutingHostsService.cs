namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Starts and stops agent sessions through the hosts the agents run on.
/// </summary>
public interface IExecutingHostsService
{
    /// <summary>
    /// Whether the host may start one more agent (it is connected and under its limit).
    /// </summary>
    Task<bool> CanStartAgentByHostBool(long hostId);

    Task StartAgentSessionAsync(long agentId);

    Task StopAgentSessionAsync(long agentId);
}
