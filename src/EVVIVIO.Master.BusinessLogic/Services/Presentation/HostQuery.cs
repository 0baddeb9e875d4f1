/*
 * Holds the query shared by both host list services and the host edit lookup. ListAsync filters,
 * sorts and pages hosts, and loads the access group and non-deleted agents that the row mappers
 * need. StreamAsync reads the whole result by calling ListAsync in fixed batches. The extension
 * methods turn a loaded host into the nested items of a row. They depend on AccessGroup and Agents
 * having been included, as ListAsync does.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The query shared by the host lists: filter, sorting and the row of a host.
/// </summary>
internal static class HostQuery
{
    /// <summary>
    /// Maps the sort keys sent by clients, in any case, to entity property paths. "Host" and
    /// "Host.Name" both sort by Name, and "AccessGroup" sorts by the group's name, not its id.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["Name"] = "Name",
        ["Host"] = "Name",
        ["Host.Name"] = "Name",
        ["Version"] = "Version",
        ["Description"] = "Description",
        ["AccessGroup"] = "AccessGroup.Name",
        ["AccessGroup.Name"] = "AccessGroup.Name",
        ["CreatedOn"] = "CreatedOn",
        ["ModifiedOn"] = "ModifiedOn",
    };

    public static Task<(List<Host> Hosts, long Total)> ListAsync(IMasterDatabaseFactory database, IMasterUser user,
        ListFilterBase? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take) =>
        database.QueryAsync<Host, (List<Host>, long)>(async query =>
        {
            var filtered = Filter(query, filter);
            // Name then Id is the default order when no sorter is given. The Id tie-break keeps
            // pages stable for hosts with equal names. Only non-deleted agents are included, and
            // split queries load them apart from the hosts.
            var hosts = await filtered.Sort(sorters, Columns, "Name, Id").Page(skip, take)
                .Include(h => h.AccessGroup).Include(h => h.Agents.Where(a => !a.IsDeleted)).AsSplitQuery().ToListAsync();
            // Total counts the filtered hosts before paging. For example, 37 matches with skip 20
            // and take 10 give 10 hosts and a total of 37.
            return (hosts, await filtered.LongCountAsync());
        }, user: user);

    public static async IAsyncEnumerable<Host> StreamAsync(IMasterDatabaseFactory database, IMasterUser user,
        ListFilterBase? filter, IEnumerable<ListSortingModel>? sorters)
    {
        const int batch = 500;
        // Sorters are copied once, so every batch sorts with the same list and a lazy sequence is
        // not re-enumerated.
        var sorting = sorters?.ToList();
        for (var skip = 0; ; skip += batch)
        {
            var (hosts, _) = await ListAsync(database, user, filter, sorting, skip, batch);
            foreach (var host in hosts)
            {
                yield return host;
            }

            // A short batch means the end. For 1,200 hosts the batches are 500, 500 and 200, and
            // it stops after the 200. For exactly 1,000 it reads one more, empty batch.
            if (hosts.Count < batch)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns null when the lookup with the user finds no host. Otherwise it returns the editable
    /// fields, including the stored Key.
    /// </summary>
    public static async Task<HostModelEdit?> GetByIdAsync(IMasterDatabaseFactory database, IMasterUser user, long id)
    {
        var host = await database.GetByIdAsync<Host>(id, user: user);
        return host == null
            ? null
            : new HostModelEdit { Id = host.Id, Name = host.Name, Description = host.Description, AgentsLimit = host.MaxAgentsCount, AccessGroupId = host.AccessGroupId, Key = host.Key };
    }

    public static HostFacadeListHostItem ToHostItem(this Host host) => new()
    {
        Id = host.Id,
        Name = host.Name,
        IsConnect = host.ConnectionId != null,
        ConnectedAgentsCount = host.Agents.Count(a => a.State == AgentState.Connected),
        MaxAgentsCount = host.MaxAgentsCount,
    };

    public static List<HostFacadeListAgentItem> ToAgentItems(this Host host) =>
        host.Agents.OrderBy(a => a.Name).Select(a => new HostFacadeListAgentItem { Id = a.Id, Name = a.Name, Action = a.Action }).ToList();

    /// <summary>
    /// Null when the host has no access group or the group was not included.
    /// </summary>
    public static IdNameItem? ToAccessGroupItem(this Host host) =>
        host.AccessGroup == null ? null : new IdNameItem(host.AccessGroup.Id, host.AccessGroup.Name);

    private static IQueryable<Host> Filter(IQueryable<Host> query, ListFilterBase? filter)
    {
        var term = filter.Term();
        if (term != null)
        {
            // A free-text term matches part of the lowercased name or description. Hosts with no
            // description can match only by name.
            query = query.Where(h => h.Name.ToLower().Contains(term) || (h.Description != null && h.Description.ToLower().Contains(term)));
        }

        var names = filter.Values("Host").Select(n => n.ToLowerInvariant()).ToList();
        if (names.Count > 0)
        {
            // Host names must match whole, with case ignored by lowercasing both sides.
            query = query.Where(h => names.Contains(h.Name.ToLower()));
        }

        // Each version value adds its own Where, so a host must contain every given version text.
        // For example, "2.1" and "beta" both must appear.
        foreach (var version in filter.Values("HostVersion").Select(v => v.ToLowerInvariant()))
        {
            query = query.Where(h => h.Version != null && h.Version.ToLower().Contains(version));
        }

        var accessGroupIds = filter.Ids("AccessGroup.Id");
        if (accessGroupIds.Count > 0)
        {
            // Filtering by access group leaves out hosts with no group.
            query = query.Where(h => h.AccessGroupId != null && accessGroupIds.Contains(h.AccessGroupId.Value));
        }

        var accessGroupNames = filter.Values("AccessGroup").Select(n => n.ToLowerInvariant()).ToList();
        if (accessGroupNames.Count > 0)
        {
            query = query.Where(h => h.AccessGroup != null && accessGroupNames.Contains(h.AccessGroup.Name.ToLower()));
        }

        return query;
    }
}
