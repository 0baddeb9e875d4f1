/*
 * Creates, edits, lists and deletes agent groups. ListAsync narrows the query by VisibleAsync,
 * then by the search term and name filters, then sorts through the Columns map and pages. Its
 * total is counted on the filtered query before paging. DeleteAsync checks for bound agents twice:
 * first outside the transaction through GetBindedAgentsAsync, then again on the group loaded
 * inside it. It then unlinks the remaining agents and access groups before deleting.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Agent groups; a group can be deleted only while no agent is bound to it.
/// </summary>
public class AgentGroupsService : IAgentGroupsService
{
    /// <summary>
    /// These are the sort keys ListAsync accepts, matched without regard to case, each mapped to a
    /// property name.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["Name"] = "Name",
        ["Description"] = "Description",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public AgentGroupsService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// For a user who is not an administrator, the groups of no access group or of one of the user's.
    /// </summary>
    public async Task<ListItemsResult<AgentGroupListItem>> ListAsync(AgentGroupsListFilter? filter, IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset, int skip, int take)
    {
        var visible = await VisibleAsync();
        return await _database.QueryAsync<AgentGroup, ListItemsResult<AgentGroupListItem>>(async query =>
        {
            // Visibility is applied first, so search and the total only ever see groups the user
            // may view.
            query = visible(query);
            var term = filter.Term();
            if (term != null)
            {
                // Name and description are lowercased on the query side, so the term must already
                // be lowercase to match.
                query = query.Where(g => g.Name.ToLower().Contains(term) || (g.Description != null && g.Description.ToLower().Contains(term)));
            }

            // Each name value adds its own Where, so a group must contain every given name; for
            // example, "web" and "prod" both match only "prod-web".
            foreach (var name in filter.Values(nameof(AgentGroup.Name)).Select(n => n.ToLowerInvariant()))
            {
                query = query.Where(g => g.Name.ToLower().Contains(name));
            }

            // Sorting happens before paging, and the "Name, Id" default breaks ties between equal
            // names so pages stay stable.
            var items = await query.Sort(sorters, Columns, "Name, Id").Page(skip, take)
                .Select(g => new AgentGroupListItem { Id = g.Id, Name = g.Name, Description = g.Description! }).ToListAsync();
            // Two queries run here: the page, then a count of the filtered query without paging.
            return new ListItemsResult<AgentGroupListItem> { Items = items, Total = await query.LongCountAsync() };
        });
    }

    public Task<List<AgentGroup>> GetAllAsync(long? accessGroupId = null) =>
        _database.QueryAsync<AgentGroup>(q =>
            (accessGroupId is { } id ? q.Where(g => g.AccessGroups.Any(a => a.Id == id)) : q).OrderBy(g => g.Name).ToListAsync());

    public Task<List<AgentGroup>> ListAgentGroupsByIdsAsync(List<long> ids) =>
        _database.QueryAsync<AgentGroup>(q => q.Where(g => ids.Contains(g.Id)).OrderBy(g => g.Name).ToListAsync(), q => q.Include(g => g.AccessGroups));

    public Task<AgentGroup?> GetByIdAsync(long id) => _database.GetByIdAsync<AgentGroup>(id);

    public async Task<AgentGroup> CreateAsync(AgentGroup agentGroup)
    {
        // Only Name and Description are copied, so an Id or linked collections on the argument are
        // not inserted.
        var created = new AgentGroup { Name = agentGroup.Name, Description = agentGroup.Description };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(created);
            await db.CommitAsync();
        });
        return created;
    }

    public Task UpdateAsync(AgentGroup agentGroup) => _database.RunInTransactionAsync(async db =>
    {
        // Only Name and Description are overwritten; the group's links are kept.
        var stored = await db.FindAsync<AgentGroup>(g => g.Id == agentGroup.Id)
                     ?? throw new ItemNotFoundException($"Agent group {agentGroup.Id} not found");
        stored.Name = agentGroup.Name;
        stored.Description = agentGroup.Description;
        await db.CommitAsync();
    });

    /// <summary>
    /// Throws <see cref="ReferencesFoundException"/> with the bound agents while there are any.
    /// </summary>
    public async Task DeleteAsync(long id)
    {
        // The pre-check reports every bound agent before any transaction is opened.
        var bound = await GetBindedAgentsAsync(id);
        if (bound.Count > 0)
        {
            throw new ReferencesFoundException(ReferenceType.Agent, bound);
        }

        await _database.RunInTransactionAsync(async db =>
        {
            var group = await db.FindAsync<AgentGroup>(g => g.Id == id, q => q.Include(g => g.Agents).Include(g => g.AccessGroups))
                        ?? throw new ItemNotFoundException($"Agent group {id} not found");
            // This repeats the check on the group loaded inside the transaction, so an agent bound
            // after the pre-check still blocks the delete.
            if (group.Agents.Any(a => !a.IsDeleted))
            {
                throw new ReferencesFoundException(ReferenceType.Agent, group.Agents.Where(a => !a.IsDeleted).ToDictionary(a => a.Id, a => a.Name));
            }

            // Only deleted agents can remain linked at this point. Their links and the access
            // group links are cleared so those join rows are removed along with the group.
            group.Agents.Clear();
            group.AccessGroups.Clear();
            db.Delete(group);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Deleted agents are excluded, so a group linked only to deleted agents counts as free; the
    /// result maps agent id to name.
    /// </summary>
    public Task<Dictionary<long, string>> GetBindedAgentsAsync(long agentGroupId) =>
        _database.QueryAsync<Agent, Dictionary<long, string>>(q => q
            .Where(a => !a.IsDeleted && a.AgentGroups.Any(g => g.Id == agentGroupId))
            .ToDictionaryAsync(a => a.Id, a => a.Name));

    private async Task<Func<IQueryable<AgentGroup>, IQueryable<AgentGroup>>> VisibleAsync()
    {
        if (_user.IsAdmin)
        {
            // Administrators get the query unchanged and see every group.
            return q => q;
        }

        var ids = await _user.GetAccessGroupIdsAsync();
        // A group with no access groups is visible to everyone. The user's ids are fetched once
        // and captured in the returned filter.
        return q => q.Where(g => !g.AccessGroups.Any() || g.AccessGroups.Any(a => ids.Contains(a.Id)));
    }
}
