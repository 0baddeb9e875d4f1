/*
 * Manages mail accounts and their per-protocol server settings: paged listing, lookups, create,
 * update, delete and choosing the one default account. Most reads and the existence check pass the
 * current user to the database factory, and writes first confirm through EnsureVisibleAsync that
 * the user can see the account before loading it inside a transaction. ClearDefaultAsync keeps the
 * default flag on one account and is called in the same transaction by every path that makes an
 * account default. Passwords go through Secret, which encrypts new values and keeps stored ones
 * when the form sends none.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Mail accounts of the user's access groups: list, editing, the default account. Passwords are
/// stored encrypted; an empty password on an update keeps the stored one (forms never show it).
/// </summary>
public class MailAccountListService : IMailAccountListService
{
    /// <summary>
    /// Maps the client's filter and sort field names, compared without case, to entity properties;
    /// the grid's DefaultMailAccountHeader column sorts and filters on IsDefault.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AccessGroup"] = "AccessGroupId",
        ["DefaultMailAccountHeader"] = "IsDefault",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ICredentialManager _credentialManager;

    public MailAccountListService(IMasterDatabaseFactory database, IMasterUser user, ICredentialManager credentialManager)
    {
        _database = database;
        _user = user;
        _credentialManager = credentialManager;
    }

    public async Task<ListItemsResult<MailAccountListItem>> ListAsync(MailAccountListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Search matches the term in name, description, email or login; without a sorter the list
        // is ordered by Name. Protocols and access group are loaded so ToItem can build logins,
        // emails and servers.
        var page = await _database.QueryAsync<MailAccountSettings, ListItemsResult<MailAccountSettings>>(q => q
                .Search(filters?.SearchTerm, m => m.Name, m => m.Description, m => m.Email, m => m.Login)
                .Filter(filters, Fields)
                .Sort(sorters, "Name", false, Fields)
                .ToPageAsync(skip, take),
            q => q.Include(m => m.Protocols).Include(m => m.AccessGroup), _user);
        return new ListItemsResult<MailAccountListItem> { Items = page.Items.Select(ToItem).ToList(), Total = page.Total };
    }

    public async IAsyncEnumerable<MailAccountListItem> StreamAsync(MailAccountListFilter? filters, ListSortingModel[] sorters)
    {
        // Takes everything in one ListAsync call with skip and take both zero instead of paging in
        // batches.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public Task<MailAccountSettings?> GetByIdAsync(long id) =>
        _database.GetByIdAsync<MailAccountSettings>(id, q => q.Include(m => m.Protocols).Include(m => m.AccessGroup), _user);

    public async Task<MailAccountSettings> GetByIdOrThrowAsync(long id) =>
        await GetByIdAsync(id) ?? throw new ItemNotFoundException($"Mail account {id} not found");

    /// <summary>
    /// Unlike the other reads here, no user is passed to this query.
    /// </summary>
    public Task<MailAccountSettings?> GetDefaultAsync() =>
        _database.QuerySingleAsync<MailAccountSettings>(q => q.FirstOrDefaultAsync(m => m.IsDefault), q => q.Include(m => m.Protocols).Include(m => m.AccessGroup));

    /// <summary>
    /// The first account becomes the default one; a new default account takes the place of the old.
    /// </summary>
    public async Task<long> CreateAsync(MailAccountSettings mailAccount)
    {
        // CreatedOn is set here; Copy then fills the remaining fields, encrypting the password.
        var account = new MailAccountSettings { CreatedOn = DateTime.UtcNow };
        Copy(mailAccount, account);
        foreach (var protocol in mailAccount.Protocols)
        {
            var created = new MailAccountSettingsProtocol();
            Copy(protocol, created);
            account.Protocols.Add(created);
        }

        // Example: with no default account yet, the new account becomes default even if IsDefault
        // was false.
        account.IsDefault = mailAccount.IsDefault || !await _database.HasAnyAsync<MailAccountSettings>(m => m.IsDefault);
        await _database.RunInTransactionAsync(async db =>
        {
            if (account.IsDefault)
            {
                // Passing null clears every current default, since no Id equals null.
                await ClearDefaultAsync(db, null);
            }

            db.Insert(account);
            await db.CommitAsync();
        });
        // The new Id is read only after the transaction has run.
        return account.Id;
    }

    /// <summary>
    /// Protocols missing from the update are removed, the others changed or added. The default
    /// account stays default (another account is made default instead).
    /// </summary>
    public async Task UpdateAsync(MailAccountSettings mailAccount)
    {
        // The visibility check is the user-scoped query; the find inside the transaction passes no
        // user.
        await EnsureVisibleAsync(mailAccount.Id);
        await _database.RunInTransactionAsync(async db =>
        {
            var account = await db.FindAsync<MailAccountSettings>(m => m.Id == mailAccount.Id, q => q.Include(m => m.Protocols))
                          ?? throw new ItemNotFoundException($"Mail account {mailAccount.Id} not found");
            var wasDefault = account.IsDefault;
            Copy(mailAccount, account);
            // An update can make an account default but never undefault it: true stays true
            // whatever the form sends.
            account.IsDefault = wasDefault || mailAccount.IsDefault;
            account.ModifiedOn = DateTime.UtcNow;
            // Stored protocols the update has no entry for are removed from the collection and
            // deleted; ToList snapshots them before the collection changes.
            foreach (var stored in account.Protocols.Where(p => mailAccount[p.Protocol] == null).ToList())
            {
                account.Protocols.Remove(stored);
                db.Delete(stored);
            }

            foreach (var protocol in mailAccount.Protocols)
            {
                // The indexer finds a protocol by its kind; a kind not stored yet gets a new row,
                // then both cases take the given values.
                var stored = account[protocol.Protocol];
                if (stored == null)
                {
                    stored = new MailAccountSettingsProtocol();
                    account.Protocols.Add(stored);
                }

                Copy(protocol, stored);
            }

            // Others are cleared only when this account has just become default, which leaves its
            // own flag set.
            if (account.IsDefault && !wasDefault)
            {
                await ClearDefaultAsync(db, account.Id);
            }

            await db.CommitAsync();
        });
    }

    /// <summary>
    /// The workflows whose activities use the mail account (work definitions use none).
    /// </summary>
    public Task<Dictionary<long, string>> ListDependentProcessesAsync(long id) => WorkflowReferences.ListAsync(_database, id,
        ParameterSourceTypes.MailAccounts, ParameterSourceTypes.SmtpMailAccounts, ParameterSourceTypes.ImapMailAccounts);

    public async Task DeleteAsync(long id)
    {
        await EnsureVisibleAsync(id);
        await _database.RunInTransactionAsync(async db =>
        {
            var account = await db.FindAsync<MailAccountSettings>(m => m.Id == id, q => q.Include(m => m.Protocols))
                          ?? throw new ItemNotFoundException($"Mail account {id} not found");
            // Protocol rows are deleted explicitly before the account itself.
            foreach (var protocol in account.Protocols)
            {
                db.Delete(protocol);
            }

            db.Delete(account);
            await db.CommitAsync();
        });
    }

    public async Task SetDefaultAsync(long id)
    {
        await EnsureVisibleAsync(id);
        await _database.RunInTransactionAsync(async db =>
        {
            var account = await db.FindAsync<MailAccountSettings>(m => m.Id == id) ?? throw new ItemNotFoundException($"Mail account {id} not found");
            // Every other default is cleared in the same transaction before this one is set, so
            // one commit switches the default.
            await ClearDefaultAsync(db, id);
            account.IsDefault = true;
            await db.CommitAsync();
        });
    }

    private async Task ClearDefaultAsync(IMasterUnitOfWork db, long? keepId)
    {
        // Ids are read through the factory, then each account is loaded through db so the flag
        // change is tracked by the unit of work the caller commits.
        var defaults = await _database.QueryAsync<MailAccountSettings, List<long>>(q => q.Where(m => m.IsDefault && m.Id != keepId).Select(m => m.Id).ToListAsync());
        foreach (var defaultId in defaults)
        {
            var other = await db.FindAsync<MailAccountSettings>(m => m.Id == defaultId);
            if (other != null)
            {
                other.IsDefault = false;
            }
        }
    }

    private async Task EnsureVisibleAsync(long id)
    {
        // An account the user's query cannot see throws the same not-found error as a missing one.
        if (!await _database.HasAnyAsync<MailAccountSettings>(m => m.Id == id, _user))
        {
            throw new ItemNotFoundException($"Mail account {id} not found");
        }
    }

    /// <summary>
    /// IsDefault, CreatedOn, ModifiedOn and Protocols are not copied; callers set them.
    /// </summary>
    private void Copy(MailAccountSettings from, MailAccountSettings to)
    {
        to.Name = from.Name;
        to.Description = from.Description;
        to.Email = from.Email;
        to.Login = from.Login;
        to.Password = Secret(from.Password, to.Password);
        to.EnableSsl = from.EnableSsl;
        to.AuthenticationType = from.AuthenticationType;
        to.ExtendedSettings = from.ExtendedSettings;
        to.AccessGroupId = from.AccessGroupId;
    }

    private void Copy(MailAccountSettingsProtocol from, MailAccountSettingsProtocol to)
    {
        to.Protocol = from.Protocol;
        to.Host = from.Host;
        to.Port = from.Port;
        to.EnableSsl = from.EnableSsl;
        to.AnonymousAuthentication = from.AnonymousAuthentication;
        to.Email = from.Email;
        to.Login = from.Login;
        to.Password = Secret(from.Password, to.Password);
    }

    /// <summary>
    /// The given password encrypted, or the stored one when none is given.
    /// </summary>
    private string? Secret(string? given, string? stored) =>
        string.IsNullOrEmpty(given) ? stored : _credentialManager.EncryptData(given);

    /// <summary>
    /// Logins and emails merge the account's values with its protocols', drop empty ones and keep
    /// each once; servers read host:port with invariant digits, such as host:587; a missing access
    /// group gives null.
    /// </summary>
    private static MailAccountListItem ToItem(MailAccountSettings m) => new()
    {
        Id = m.Id,
        Name = m.Name,
        Description = m.Description!,
        AuthenticationType = m.AuthenticationType.ToString(),
        Logins = new[] { m.Login }.Concat(m.Protocols.Select(p => p.Login)).Where(l => !string.IsNullOrEmpty(l)).Distinct().ToList()!,
        Emails = new[] { m.Email }.Concat(m.Protocols.Select(p => p.Email)).Where(e => !string.IsNullOrEmpty(e)).Distinct().ToList()!,
        MailServers = m.Protocols.Where(p => !string.IsNullOrEmpty(p.Host))
            .Select(p => p.Host + ":" + p.Port.ToString(CultureInfo.InvariantCulture)).ToList(),
        DefaultMailAccountHeader = m.IsDefault,
        AccessGroup = m.AccessGroup == null ? null! : new IdNameItem(m.AccessGroup.Id, m.AccessGroup.Name),
        CreatedOn = m.CreatedOn,
        ModifiedOn = m.ModifiedOn,
    };
}
