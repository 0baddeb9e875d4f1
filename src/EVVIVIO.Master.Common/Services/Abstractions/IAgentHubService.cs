using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Sends commands to connected agents.
/// </summary>
public interface IAgentHubService
{
    Task DisconnectAsync(string agentName);

    /// <summary>
    /// A screenshot of the agent's screen; empty when the agent does not answer.
    /// </summary>
    Task<byte[]> RequestScreenAsync(long agentId);

    /// <summary>
    /// The agent's diagnostic data as JSON; empty when the agent does not answer.
    /// </summary>
    Task<string> RequestDiagnosticDataAsync(long agentId, int processCount, int logCount);

    /// <summary>
    /// Tells the agent to run the project version whose file it downloads from the project hub.
    /// </summary>
    Task RunRobotWithoutProjectBinaryAsync(string agentName, string fileId, string fileHash, string entryPoint, string sentParameters);

    Task StopRobotAsync(string agentName);

    /// <summary>
    /// The agent's state; Offline when it does not answer.
    /// </summary>
    Task<StateModel> GetStateAsync(long agentId);
}
