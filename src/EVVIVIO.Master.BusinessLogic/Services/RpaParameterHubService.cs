/*
 * Serves RPA parameters to agents. Reads go straight to an inner RpaParameterService, whose agent
 * path limits them to parameters of no access group or of the agent's group. Writes pass
 * CheckAccessAsync first. The inner service is built with the system user, so its user filter
 * hides nothing and the agent id is the only restriction. A parameter created by key is put in the
 * agent's access group.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// RPA parameters for a connected agent: it reads and changes only the parameters of no access
/// group or of its own; a parameter it creates belongs to its access group.
/// </summary>
public class RpaParameterHubService : IRpaParameterHubService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly RpaParameterService _parameters;

    public RpaParameterHubService(IMasterDatabaseFactory databaseFactory, ICredentialManager credentialManager, IEncryptionService encryptionService)
    {
        _databaseFactory = databaseFactory;
        _parameters = new RpaParameterService(databaseFactory, SystemMasterUser.Create(), credentialManager, encryptionService);
    }

    public Task<string> GetValueById(long dataId, long agentId) => _parameters.GetValueById(dataId, agentId);

    public Task<string?> GetValueByKey(string key, long agentId) => _parameters.GetValueByKey(key, agentId);

    public Task<string> GetCredentialById(long dataId, long agentId) => _parameters.GetCredentialById(dataId, agentId);

    public Task<string?> GetCredentialByKey(string key, long agentId) => _parameters.GetCredentialByKey(key, agentId);

    public async Task UpdateByIdAsync(long dataId, long agentId, string value, string? description = null, DataType? type = null)
    {
        await CheckAccessAsync(p => p.Id == dataId, agentId);
        // No key is passed, so an id that matches nothing throws instead of creating a parameter.
        await _parameters.UpdateByIdAsync(dataId, value, description, type);
    }

    public async Task UpdateOrCreateByKeyAsync(string key, long agentId, string value, string? description = null, DataType? type = null)
    {
        // A key that matches nothing passes the check and leads to a new parameter in the agent's
        // group; a null group makes it a parameter of no group.
        var agentGroupId = await CheckAccessAsync(p => p.Key == key, agentId);
        await _parameters.SaveAsync(p => p.Key == key, key, value, description, type, agentGroupId);
    }

    /// <summary>
    /// Refuses a parameter of another access group than the agent's; returns the agent's group.
    /// </summary>
    private async Task<long?> CheckAccessAsync(System.Linq.Expressions.Expression<Func<RpaParameter, bool>> match, long agentId)
    {
        var system = SystemMasterUser.Create();
        // An unknown agent, or one without a group, gives null, so it may only touch parameters of
        // no group.
        var agentGroupId = await _databaseFactory.QueryAsync<Agent, long?>(q => q.Where(a => a.Id == agentId).Select(a => a.AccessGroupId).FirstOrDefaultAsync(), user: system);
        var groups = await _databaseFactory.QueryAsync<RpaParameter, List<long?>>(q => q.Where(match).Select(p => p.AccessGroupId).ToListAsync(), user: system);
        // Parameters without a group are open to every agent. With the agent in group 3, a
        // parameter of group 3 or of no group passes, and one of group 5 throws
        // NotAuthorizedException.
        if (groups.Any(g => g != null && g != agentGroupId))
        {
            throw new NotAuthorizedException($"Agent {agentId} may not change this RPA parameter.");
        }

        return agentGroupId;
    }
}
