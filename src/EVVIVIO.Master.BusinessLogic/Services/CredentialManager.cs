/*
 * Encrypts secrets with a SecretCipher and rotates the key across every stored secret.
 * ChangeCredentialInfo first reads, in separate queries, the ids of non-empty secrets of six
 * entity kinds. It then reloads each one inside a single transaction, decrypts it with the current
 * key and encrypts it with the target key, staging that key in the same transaction. The in-memory
 * cipher switches to the new key only after the commit. Without a database, only encryption and
 * the key check work.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Credentials;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class CredentialManager : ICredentialManager
{
    private readonly SecretCipher _cipher;
    /// <summary>
    /// Optional; ChangeCredentialInfo throws InvalidOperationException when no database is given.
    /// </summary>
    private readonly IMasterDatabaseFactory? _database;

    public CredentialManager(SecretCipher cipher, IMasterDatabaseFactory? database = null)
    {
        _cipher = cipher;
        _database = database;
    }

    public Task<bool> CredentialInfoIsUpToDate() => _cipher.IsKeyReadableAsync();

    public string EncryptData(string data) => _cipher.Encrypt(data);

    /// <summary>
    /// Re-encrypts every stored secret with a new random key (or the current one) in one transaction
    /// and stores the key. When a secret cannot be decrypted nothing changes, and those secrets are
    /// returned so that they can be entered again.
    /// </summary>
    public async Task<ChangeCredentialInfoResult> ChangeCredentialInfo(bool generateNewKey)
    {
        var database = _database ?? throw new InvalidOperationException("The secrets have no database.");
        // When generateNewKey is false, the stored key is read and reused, so every secret is
        // re-encrypted with the same key, and any secret that cannot be decrypted is still
        // reported.
        var key = generateNewKey ? SecretCipher.NewKey() : await _cipher.ReadKeyAsync();
        var failed = new List<ISecretEntity>();
        // Null and empty secrets are left out here, and ReencryptAsync skips them again in case
        // they were emptied after this read.
        var agents = await IdsAsync<DetailedAgent>(database, q => q.Where(d => d.Password != null && d.Password != "").Select(d => d.Id));
        // Only parameters of type Password or Credential hold secrets; an agent parameter takes
        // its type from its RpaParameter, which is why that parameter is included when it is
        // reloaded.
        var parameters = await IdsAsync<RpaParameter>(database, q => q
            .Where(p => (p.Type == DataType.Password || p.Type == DataType.Credential) && p.Value != null && p.Value != "").Select(p => p.Id));
        var agentParameters = await IdsAsync<AgentParameter>(database, q => q
            .Where(p => (p.RpaParameter.Type == DataType.Password || p.RpaParameter.Type == DataType.Credential) && p.Value != null && p.Value != "").Select(p => p.Id));
        var settings = await IdsAsync<Setting>(database, q => q.Where(s => s.SettingType == SettingType.ActiveDirectoryBindingSecret && s.Value != null && s.Value != "").Select(s => s.Id));
        var accounts = await IdsAsync<MailAccountSettings>(database, q => q.Where(m => m.Password != null && m.Password != "").Select(m => m.Id));
        var protocols = await IdsAsync<MailAccountSettingsProtocol>(database, q => q.Where(p => p.Password != null && p.Password != "").Select(p => p.Id));

        await database.RunInTransactionAsync(async db =>
        {
            // The owner lambda decides what is reported on failure. A detailed agent reports its
            // agent, parameters and settings report themselves, and mail accounts and protocols
            // report a MailAccountSecret with the account id and name, so a protocol failure names
            // its account.
            await ReencryptAsync<DetailedAgent>(db, agents, d => d.Password, (d, v) => d.Password = v, d => d.Agent, key, failed, q => q.Include(d => d.Agent));
            await ReencryptAsync<RpaParameter>(db, parameters, p => p.Value, (p, v) => p.Value = v, p => p, key, failed);
            await ReencryptAsync<AgentParameter>(db, agentParameters, p => p.Value, (p, v) => p.Value = v, p => p, key, failed, q => q.Include(p => p.RpaParameter));
            await ReencryptAsync<Setting>(db, settings, s => s.Value, (s, v) => s.Value = v, s => s, key, failed);
            await ReencryptAsync<MailAccountSettings>(db, accounts, m => m.Password, (m, v) => m.Password = v, m => new MailAccountSecret(m.Id, m.Name), key, failed);
            await ReencryptAsync<MailAccountSettingsProtocol>(db, protocols, p => p.Password, (p, v) => p.Password = v,
                p => new MailAccountSecret(p.MailAccountSettingsId, p.MailAccountSettings.Name), key, failed, q => q.Include(p => p.MailAccountSettings));
            // Returning before the commit discards every re-encryption, so one secret that cannot
            // be decrypted keeps all secrets and the stored key unchanged.
            if (failed.Count > 0)
            {
                return;
            }

            // The key is staged in the same unit of work as the re-encrypted secrets, so both are
            // committed together.
            await _cipher.StageKeyAsync(db, key);
            await db.CommitAsync();
        });

        if (failed.Count > 0)
        {
            return new ChangeCredentialInfoResult { FailedSecrets = failed };
        }

        // The cipher switches only after a successful commit; if the transaction throws, the old
        // key stays in use.
        _cipher.Use(key);
        return new ChangeCredentialInfoResult { IsSuccess = true };
    }

    private static Task<List<long>> IdsAsync<TEntity>(IMasterDatabaseFactory database, Func<IQueryable<TEntity>, IQueryable<long>> ids) where TEntity : class =>
        database.QueryAsync<TEntity, List<long>>(q => ids(q).ToListAsync());

    private async Task ReencryptAsync<TEntity>(IMasterUnitOfWork db, List<long> ids, Func<TEntity, string?> get, Action<TEntity, string> set,
        Func<TEntity, ISecretEntity> owner, byte[] key, List<ISecretEntity> failed, Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null)
        where TEntity : class
    {
        foreach (var id in ids)
        {
            // The entity is found through the "Id" property by name, so one generic method serves
            // every entity type; include loads the navigations that get or owner need.
            var entity = await db.FindAsync<TEntity>(e => EF.Property<long>(e, "Id") == id, include);
            // A row deleted or emptied since its id was read is skipped.
            var value = entity == null ? null : get(entity);
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }

            try
            {
                set(entity!, SecretCipher.Encrypt(_cipher.Decrypt(value), key));
            }
            catch (Exception e) when (e is System.Security.Cryptography.CryptographicException or FormatException)
            {
                failed.Add(owner(entity!));
            }
        }
    }
}
