namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Asks a connected agent for diagnostic data and screenshots.
/// </summary>
public interface IAgentDiagnosticsService
{
    /// <summary>
    /// The agent's diagnostic data as JSON.
    /// </summary>
    Task<string> RequestAgentDiagnosticData(long agentId, int processCount, int logCount);

    Task<byte[]> RequestAgentScreen(long agentId);
}
