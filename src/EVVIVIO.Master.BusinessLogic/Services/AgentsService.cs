/*
 * Looks up agents and never returns one marked deleted. Single lookups return null when nothing
 * matches. The credential and key lookups also load Detailed, because the credential lookup
 * filters on it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Agents that are not deleted, looked up by id, by host and key, or by the account they run under.
/// </summary>
public class AgentsService : IAgentsService
{
    private readonly IMasterDatabaseFactory _database;

    public AgentsService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public Task<Agent?> GetAgentByIdAsync(long id, bool detailed = true) =>
        _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Id == id && !a.IsDeleted),
            detailed ? q => q.Include(a => a.Detailed).Include(a => a.Host) : null);

    public Task<Agent[]> GetAvailableAgentsAsync() =>
        _database.QueryAsync<Agent, Agent[]>(q => q.Where(a => !a.IsDeleted).OrderBy(a => a.Name).ToArrayAsync());

    public Task<Agent?> GetAgentByCredentialNameAndHostIdAsync(string credentialName, long hostId) =>
        _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => !a.IsDeleted && a.HostId == hostId
                && a.Detailed.WithCredential && a.Detailed.Login != null && a.Detailed.Login.ToLower() == credentialName.ToLower()),
            q => q.Include(a => a.Detailed));

    public Task<Agent?> GetAgentByKeyAndHostIdAsync(long hostId, Guid key) =>
        _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => !a.IsDeleted && a.HostId == hostId && a.Key == key),
            q => q.Include(a => a.Detailed));
}
