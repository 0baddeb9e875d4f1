/*
 * Stores the machine details a host service reports. Inside a transaction it loads the host,
 * formats the ClientInfo with AgentInfoStorageService.Format (the same formatting agents use),
 * writes the result into Host.ClientInfo and commits.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.RPA.Contracts.SignalR.Model;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;

/// <summary>
/// Keeps what a host service reports about its machine in <see cref="Host.ClientInfo"/>.
/// </summary>
public class HostInfoStorageService : IHostInfoStorageService
{
    private readonly IMasterDatabaseFactory _database;

    public HostInfoStorageService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    /// <exception cref="ItemNotFoundException">no host has the id</exception>
    public Task UpdateClientInfoAsync(long hostId, ClientInfo clientInfo) => _database.RunInTransactionAsync(async db =>
    {
        // A missing host throws before anything is written, so the transaction ends without a
        // commit.
        var host = await db.FindAsync<Host>(h => h.Id == hostId) ?? throw new ItemNotFoundException($"Host {hostId} not found");
        host.ClientInfo = AgentInfoStorageService.Format(clientInfo);
        await db.CommitAsync();
    });
}
