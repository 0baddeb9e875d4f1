/*
 * Reads, lists and saves RPA parameters for the injected user, or for an agent when an agent id is
 * given. Reads pass through GetAsync; PlainValue then refuses secrets while CredentialAsync
 * decrypts them, so a secret must be read through the credential methods. Writes go through
 * SaveAsync, which checks visibility with the user and then loads, validates and stores the value
 * in one transaction, encrypting secrets. RpaParameterHubService also calls SaveAsync directly to
 * give new parameters an access group.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// RPA parameters: secrets (passwords and credentials) are stored encrypted and read back only as
/// credentials. An agent sees the parameters of no access group and those of its own access group,
/// and its own value of a parameter where it has one.
/// </summary>
public class RpaParameterService : IRpaParameterService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;
    private readonly ICredentialManager _credentialManager;
    private readonly IEncryptionService _encryptionService;

    public RpaParameterService(IMasterDatabaseFactory databaseFactory, IMasterUser user, ICredentialManager credentialManager,
        IEncryptionService encryptionService)
    {
        _databaseFactory = databaseFactory;
        _user = user;
        _credentialManager = credentialManager;
        _encryptionService = encryptionService;
    }

    public static bool IsSecret(DataType type) => type is DataType.Password or DataType.Credential;

    public Task<List<RpaParameter>> ListByIdsArrAsync(IEnumerable<long> ids)
    {
        // Materialised once so the query gets a fixed list even from a lazy sequence; results are
        // ordered by key and limited to what the user sees.
        var idList = ids.ToList();
        return _databaseFactory.QueryAsync<RpaParameter>(q => q.Where(p => idList.Contains(p.Id)).OrderBy(p => p.Key).ToListAsync(), user: _user);
    }

    /// <summary>
    /// A null group name lists every visible parameter; a name lists only the parameters of that
    /// group, never those without one.
    /// </summary>
    public Task<List<RpaParameter>> ListAsync(string? accessGroupName) =>
        _databaseFactory.QueryAsync<RpaParameter>(q => q
            .Where(p => accessGroupName == null || (p.AccessGroup != null && p.AccessGroup.Name == accessGroupName))
            .OrderBy(p => p.Key)
            .ToListAsync(), q => q.Include(p => p.AccessGroup), user: _user);

    /// <summary>
    /// Throws ItemNotFoundException when nothing matches and InvalidOperationException when the
    /// parameter is a secret.
    /// </summary>
    public async Task<string> GetValueById(long dataId, long? agentId = null) =>
        PlainValue(await GetAsync(p => p.Id == dataId, agentId) ?? throw NotFound(dataId.ToString()))!;

    /// <summary>
    /// Unlike GetValueById, a missing key gives null, though a secret still throws.
    /// </summary>
    public async Task<string?> GetValueByKey(string key, long? agentId = null)
    {
        var parameter = await GetAsync(p => p.Key == key, agentId);
        return parameter == null ? null : PlainValue(parameter);
    }

    /// <summary>
    /// Decrypts secrets; a plain parameter comes back as stored.
    /// </summary>
    public async Task<string> GetCredentialById(long dataId, long? agentId = null) =>
        (await CredentialAsync(await GetAsync(p => p.Id == dataId, agentId) ?? throw NotFound(dataId.ToString())))!;

    public async Task<string?> GetCredentialByKey(string key, long? agentId = null)
    {
        var parameter = await GetAsync(p => p.Key == key, agentId);
        return parameter == null ? null : await CredentialAsync(parameter);
    }

    public Task UpdateByIdAsync(long dataId, string value, string? description = null, DataType? type = null) =>
        SaveAsync(p => p.Id == dataId, null, value, description, type, null);

    /// <summary>
    /// A parameter created here has no access group.
    /// </summary>
    public Task UpdateOrCreateByKeyAsync(string key, string value, string? description = null, DataType? type = null) =>
        SaveAsync(p => p.Key == key, key, value, description, type, null);

    /// <summary>
    /// Changes the parameter found by <paramref name="match"/>, or creates it under
    /// <paramref name="newKey"/> (in <paramref name="accessGroupId"/>) when there is none and a key
    /// is given; a secret value is encrypted. A null value, or one that does not parse as the
    /// parameter's type, is refused (ArgumentNullException, FormatException).
    /// </summary>
    internal async Task SaveAsync(System.Linq.Expressions.Expression<Func<RpaParameter, bool>> match, string? newKey, string value,
        string? description, DataType? type, long? accessGroupId)
    {
        // A null value throws before any query runs.
        ArgumentNullException.ThrowIfNull(value);
        // Looked up with the user first, so a parameter the user cannot see counts as missing and,
        // when a key is given, leads to a new parameter rather than a change.
        var visibleId = await _databaseFactory.QueryAsync<RpaParameter, long?>(q => q.Where(match).Select(p => (long?)p.Id).FirstOrDefaultAsync(), user: _user);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            // Found again by id inside the transaction so the changes apply to the row loaded
            // there.
            var parameter = visibleId.HasValue ? await db.FindAsync<RpaParameter>(p => p.Id == visibleId.Value) : null;
            if (parameter == null)
            {
                if (newKey == null)
                {
                    // match.ToString() puts the expression itself into the message.
                    throw NotFound(match.ToString());
                }

                parameter = new RpaParameter { Key = newKey, AccessGroupId = accessGroupId };
                db.Insert(parameter);
            }

            // A null type or description keeps the stored one; for a new parameter it keeps
            // whatever a new RpaParameter holds.
            parameter.Type = type ?? parameter.Type;
            parameter.Description = description ?? parameter.Description;
            // && binds before ||, so each check pairs a type with its own parse. An Integer needs
            // int.TryParse to accept the value, so "12" passes and "1.5" is refused. A Boolean
            // needs true or false in any letter case, and other types take any value.
            if (parameter.Type == DataType.Integer && !int.TryParse(value, out _) || parameter.Type == DataType.Boolean && !bool.TryParse(value, out _))
            {
                throw new FormatException($"Value '{value}' is not a valid {parameter.Type}.");
            }

            // The type is settled before this line, so changing a parameter to a secret type
            // encrypts the value in the same save.
            parameter.Value = IsSecret(parameter.Type) ? _credentialManager.EncryptData(value) : value;
            await db.CommitAsync();
        });
    }

    private async Task<RpaParameter?> GetAsync(System.Linq.Expressions.Expression<Func<RpaParameter, bool>> match, long? agentId)
    {
        // Without an agent, the result is the first match visible to the injected user.
        if (agentId == null)
        {
            return await _databaseFactory.QuerySingleAsync<RpaParameter>(q => q.Where(match).FirstOrDefaultAsync(), user: _user);
        }

        var system = SystemMasterUser.Create();
        // The agent's group is read as the system user; an unknown agent gives null, and then only
        // parameters of no group match.
        var agentGroupId = await _databaseFactory.QueryAsync<Agent, long?>(q => q.Where(a => a.Id == agentId).Select(a => a.AccessGroupId).FirstOrDefaultAsync(), user: system);
        // Only this agent's own AgentParameter rows are loaded, so FirstOrDefault below can only
        // pick up this agent's value.
        var parameter = await _databaseFactory.QuerySingleAsync<RpaParameter>(q => q
                .Where(match)
                .Where(p => p.AccessGroupId == null || p.AccessGroupId == agentGroupId)
                .FirstOrDefaultAsync(),
            q => q.Include(p => p.AgentParameter.Where(a => a.AgentId == agentId)), system);
        var own = parameter?.AgentParameter.FirstOrDefault();
        if (own != null)
        {
            // The agent's own value replaces the shared one on the returned object; nothing is
            // committed here.
            parameter!.Value = own.Value;
        }

        return parameter;
    }

    private static string? PlainValue(RpaParameter parameter) =>
        IsSecret(parameter.Type)
            ? throw new InvalidOperationException($"Parameter {parameter.Key} is a secret: read it as a credential.")
            : parameter.Value;

    /// <summary>
    /// A null or empty secret value is returned unchanged, without decryption.
    /// </summary>
    private async Task<string?> CredentialAsync(RpaParameter parameter) =>
        IsSecret(parameter.Type) && !string.IsNullOrEmpty(parameter.Value) ? await _encryptionService.DecryptValue(parameter.Value) : parameter.Value;

    /// <summary>
    /// Only builds the exception; callers throw it.
    /// </summary>
    private static ItemNotFoundException NotFound(string what) => new($"RPA parameter {what} not found");
}
