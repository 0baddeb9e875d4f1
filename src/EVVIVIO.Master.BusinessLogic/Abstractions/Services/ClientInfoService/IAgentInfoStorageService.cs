using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;

/// <summary>
/// Stores the local settings (culture, time zone, ...) an agent reports.
/// </summary>
public interface IAgentInfoStorageService
{
    Task UpdateClientInfoAsync(long agentId, ClientInfo clientInfo);
}
