/*
 * Loads a host for the current user by passing that user to the database factory, so the lookup
 * only finds hosts the user may see. A null result becomes ItemNotFoundException.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class HostFacadesService : IHostFacadesService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public HostFacadesService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Throws <see cref="ItemNotFoundException"/> also for a host outside the user's access groups.
    /// </summary>
    public async Task<Host> GetByHostIdAsync(long hostId) =>
        await _database.GetByIdAsync<Host>(hostId, user: _user) ?? throw new ItemNotFoundException($"Host {hostId} not found");
}
