/*
 * Supplies a host with the start data of its agents that are not connected. For each agent this is
 * its key and, when its detail marks it as running with credentials, the login and the decrypted
 * password.
 */
using System.Security.Cryptography;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.HostAgents;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class HostAgentsService : IHostAgentsService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IEncryptionService _encryptionService;

    public HostAgentsService(IMasterDatabaseFactory database, IEncryptionService encryptionService)
    {
        _database = database;
        _encryptionService = encryptionService;
    }

    public async Task<IEnumerable<AgentInfoModel>> GetDisconnectedAgentsInfoAsync(long hostId)
    {
        // Reads only this host's undeleted agents in any state other than Connected, with their
        // Detailed record loaded alongside.
        var agents = await _database.QueryAsync<Agent>(q => q
            .Where(a => a.HostId == hostId && !a.IsDeleted && a.State != AgentState.Connected)
            .ToListAsync(), q => q.Include(a => a.Detailed));
        var result = new List<AgentInfoModel>();
        foreach (var agent in agents)
        {
            // An agent with no Detailed record counts as without credentials, so both login and
            // password stay null.
            var withCredential = agent.Detailed is { WithCredential: true };
            result.Add(new AgentInfoModel
            {
                Key = agent.Key,
                Login = withCredential ? agent.Detailed.Login : null,
                Password = withCredential && !string.IsNullOrEmpty(agent.Detailed.Password) ? await DecryptAsync(agent.Detailed.Password) : null,
            });
        }

        return result;
    }

    /// <summary>
    /// Turns cryptographic and format failures of the cipher into DecryptionException, which tells
    /// the caller the password does not fit the current key. Other exceptions pass through.
    /// </summary>
    private async Task<string> DecryptAsync(string value)
    {
        try
        {
            return await _encryptionService.DecryptValue(value);
        }
        catch (Exception e) when (e is CryptographicException or FormatException)
        {
            throw new DecryptionException("The agent's password can't be decrypted with the current secret key");
        }
    }
}
