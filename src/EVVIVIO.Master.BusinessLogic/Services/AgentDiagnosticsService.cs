/*
 * Before forwarding a request to the agent hub, both methods load the agent through
 * IAgentFacadesService. That lookup throws when the agent is missing, deleted or outside the
 * user's access groups. The loaded agent is discarded: the call matters only for its exception, so
 * it must stay ahead of the hub call.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Asks a connected agent the user may see for its diagnostic data or a screenshot.
/// </summary>
public class AgentDiagnosticsService : IAgentDiagnosticsService
{
    private readonly IAgentFacadesService _agentFacadesService;
    private readonly IAgentHubService _agentHubService;

    public AgentDiagnosticsService(IAgentFacadesService agentFacadesService, IAgentHubService agentHubService)
    {
        _agentFacadesService = agentFacadesService;
        _agentHubService = agentHubService;
    }

    public async Task<string> RequestAgentDiagnosticData(long agentId, int processCount, int logCount)
    {
        await _agentFacadesService.GetByAgentIdAsync(agentId);
        return await _agentHubService.RequestDiagnosticDataAsync(agentId, processCount, logCount);
    }

    public async Task<byte[]> RequestAgentScreen(long agentId)
    {
        await _agentFacadesService.GetByAgentIdAsync(agentId);
        return await _agentHubService.RequestScreenAsync(agentId);
    }
}
