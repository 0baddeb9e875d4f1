using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;

/// <summary>
/// Stores the local settings (culture, time zone, ...) a host reports.
/// </summary>
public interface IHostInfoStorageService
{
    Task UpdateClientInfoAsync(long hostId, ClientInfo clientInfo);
}
