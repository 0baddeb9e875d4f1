/*
 * Handles the host screens: paged and streamed lists, editing and deleting hosts, and issuing a
 * host's sign-in token. Lists and the edit model come from HostQuery. Every change first checks,
 * with the current user, that the host is visible, and only then changes the row inside one
 * transaction. An invisible host and a missing one raise the same ItemNotFoundException. The token
 * is built from claims by the injected identity service.
 */
using System.Globalization;
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Hosts of the host screens: the list the user's access groups allow, their editing and the
/// token a host service signs in with.
/// </summary>
public class HostListService : IHostListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly IIdentityService _identityService;

    public HostListService(IMasterDatabaseFactory database, IMasterUser user, IIdentityService identityService)
    {
        _database = database;
        _user = user;
        _identityService = identityService;
    }

    public async Task<ListItemsResult<HostListItem>> ListAsync(HostListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        var (hosts, total) = await HostQuery.ListAsync(_database, _user, filter, sorters, skip, take);
        return new ListItemsResult<HostListItem> { Items = hosts.Select(ToItem).ToList(), Total = total };
    }

    public async IAsyncEnumerable<HostListItem> StreamAsync(HostListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        await foreach (var host in HostQuery.StreamAsync(_database, _user, filter, sorters))
        {
            yield return ToItem(host);
        }
    }

    public Task<HostModelEdit?> GetByIdAsync(long id) => HostQuery.GetByIdAsync(_database, _user, id);

    /// <summary>
    /// The Id is read after the commit, once the insert has given the entity its key.
    /// </summary>
    public async Task<long?> CreateAsync(HostModelNew model)
    {
        var host = new Host
        {
            Name = model.Name,
            Description = model.Description,
            MaxAgentsCount = model.AgentsLimit,
            AccessGroupId = model.AccessGroupId,
            // The key the form sends, a new one only where it sends none.
            Key = model.Key != Guid.Empty ? model.Key : Guid.NewGuid(),
            CreatedOn = DateTime.UtcNow,
        };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(host);
            await db.CommitAsync();
        });
        return host.Id;
    }

    /// <summary>
    /// Returns false, and writes nothing, when no field differs. In that case ModifiedOn is left as
    /// it was.
    /// </summary>
    public async Task<bool> UpdateAsync(HostModelEdit model)
    {
        // The visibility check runs with the current user before the transaction. The later
        // FindAsync is not given the user, so this check is what limits edits to visible hosts.
        await EnsureVisibleAsync(model.Id);
        var changed = false;
        await _database.RunInTransactionAsync(async db =>
        {
            var host = await db.FindAsync<Host>(h => h.Id == model.Id) ?? throw new ItemNotFoundException($"Host {model.Id} not found");
            // A key left out (Guid.Empty, as the V2 API sends) keeps the stored one.
            var key = model.Key != Guid.Empty ? model.Key : host.Key;
            // For example, the same name, description, limit and group, with Key = Guid.Empty,
            // resolves key to the stored one. Then changed is false and the method returns without
            // committing.
            changed = host.Name != model.Name || host.Description != model.Description || host.Key != key
                      || host.MaxAgentsCount != model.AgentsLimit || host.AccessGroupId != model.AccessGroupId;
            if (!changed)
            {
                return;
            }

            host.Name = model.Name;
            host.Description = model.Description;
            host.Key = key;
            host.MaxAgentsCount = model.AgentsLimit;
            host.AccessGroupId = model.AccessGroupId;
            host.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return changed;
    }

    /// <summary>
    /// Deletes the host unless agents are bound to it; agents deleted before let go of it.
    /// </summary>
    public async Task<HostDeleteResult> DeleteByIdAsync(long id)
    {
        await EnsureVisibleAsync(id);
        var result = new HostDeleteResult();
        // The dependency check and the delete share one transaction, so the agents are read in the
        // same unit of work that removes the host.
        await _database.RunInTransactionAsync(async db =>
        {
            var host = await db.FindAsync<Host>(h => h.Id == id, q => q.Include(h => h.Agents))
                       ?? throw new ItemNotFoundException($"Host {id} not found");
            result.Name = host.Name;
            // Only agents not marked deleted block the delete. Their id and name go back to the
            // caller, which shows them instead of deleting.
            result.DependentAgents = host.Agents.Where(a => !a.IsDeleted).ToDictionary(a => a.Id, a => a.Name);
            result.HasAnyDependencies = result.DependentAgents.Count > 0;
            if (result.HasAnyDependencies)
            {
                return;
            }

            // This also reaches deleted agents, since the include loaded them all. Detaching them
            // in the same commit lets the host row go while their rows stay.
            foreach (var agent in host.Agents)
            {
                agent.HostId = null;
            }

            db.Delete(host);
            await db.CommitAsync();
        });
        return result;
    }

    public async Task<HostTokenModel> GetTokenAsync(Guid hostKey)
    {
        // The host is found by its key alone; no user is passed. An unknown key throws
        // ItemNotFoundException.
        var host = await _database.QuerySingleAsync<Host>(q => q.FirstOrDefaultAsync(h => h.Key == hostKey))
                   ?? throw new ItemNotFoundException("Host not found");
        // A hub token ("target" hub) whose user is the host id (its name claim is SignalR's user
        // id), so the host hub knows the caller and commands reach it by its id.
        var id = host.Id.ToString(CultureInfo.InvariantCulture);
        var identity = new ClaimsIdentity(
        [
            new Claim(ClaimTypes.NameIdentifier, id),
            new Claim(ClaimTypes.Name, id),
            new Claim("target", "hub"),
        ], "Bearer");
        // Username is the host's display name. The token's own identity is the numeric id set
        // above.
        return new HostTokenModel { Token = _identityService.BuildTokenByClaims(identity), Username = host.Name };
    }

    /// <summary>
    /// Runs the existence check with the current user. A host outside the user's access shows up as
    /// "not found", not as a separate error.
    /// </summary>
    private async Task EnsureVisibleAsync(long id)
    {
        if (!await _database.HasAnyAsync<Host>(h => h.Id == id, _user))
        {
            throw new ItemNotFoundException($"Host {id} not found");
        }
    }

    /// <summary>
    /// Same mapping as the facade row. Nulls from Version, Description or AccessGroup pass through
    /// despite the !.
    /// </summary>
    private static HostListItem ToItem(Host host) => new()
    {
        Id = host.Id,
        Name = host.Name,
        Host = host.ToHostItem(),
        Version = host.Version!,
        Description = host.Description!,
        Agents = host.ToAgentItems(),
        AccessGroup = host.ToAccessGroupItem()!,
        CreatedOn = host.CreatedOn,
        ModifiedOn = host.ModifiedOn,
    };
}
