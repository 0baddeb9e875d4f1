/*
 * Loads one agent that is not deleted, together with its Detailed and Host data, through
 * QuerySingleAsync with the current user passed in. A null result becomes ItemNotFoundException
 * rather than a null return, so callers can use this lookup as an access check and ignore the
 * agent it returns.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class AgentFacadesService : IAgentFacadesService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public AgentFacadesService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Throws <see cref="ItemNotFoundException"/> also for an agent outside the user's access groups.
    /// </summary>
    public async Task<Agent> GetByAgentIdAsync(long agentId) =>
        await _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Id == agentId && !a.IsDeleted),
            q => q.Include(a => a.Detailed).Include(a => a.Host), _user)
        ?? throw new ItemNotFoundException($"Agent {agentId} not found");
}
