/*
 * Shared query pieces for the agent lists. Filter always drops deleted agents, then narrows by
 * search term and by the id lists of the filter. ListAsync sorts through the Columns map, pages,
 * loads the related rows and counts the filtered total, all within one user-scoped query.
 * StreamAsync calls ListAsync batch by batch until a short batch arrives. The mapping helpers
 * build the agent and group parts of the rows.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The filter and the row parts shared by the agent lists.
/// </summary>
internal static class AgentQuery
{
    /// <summary>
    /// Maps column keys from the screens to entity paths, ignoring case. A key and its dotted form
    /// lead to the same path, so Host and Host.Name both sort by host name.
    /// </summary>
    public static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["Agent"] = "Name",
        ["Agent.Name"] = "Name",
        ["Host"] = "Host.Name",
        ["Host.Name"] = "Host.Name",
        ["Description"] = "Detailed.Description",
        ["AccessGroup"] = "AccessGroup.Name",
        ["AccessGroup.Name"] = "AccessGroup.Name",
        ["CreatedOn"] = "CreatedOn",
        ["ModifiedOn"] = "ModifiedOn",
    };

    public static IQueryable<Agent> Filter(this IQueryable<Agent> query, ListFilterBase? filter)
    {
        query = query.Where(a => !a.IsDeleted);
        // With a term, an agent matches on its name, its host name or its description, each
        // lowercased. A null term adds no text filter.
        var term = filter.Term();
        if (term != null)
        {
            query = query.Where(a => a.Name.ToLower().Contains(term)
                                     || (a.Host != null && a.Host.Name.ToLower().Contains(term))
                                     || (a.Detailed.Description != null && a.Detailed.Description.ToLower().Contains(term)));
        }

        var agentIds = filter.Ids("Agent");
        if (agentIds.Count > 0)
        {
            query = query.Where(a => agentIds.Contains(a.Id));
        }

        var hostIds = filter.Ids("Host");
        if (hostIds.Count > 0)
        {
            query = query.Where(a => a.HostId != null && hostIds.Contains(a.HostId.Value));
        }

        var groupIds = filter.Ids("AgentGroups");
        if (groupIds.Count > 0)
        {
            query = query.Where(a => a.AgentGroups.Any(g => groupIds.Contains(g.Id)));
        }

        // Access groups can come from both the column filter and the fast filter. Their ids are
        // merged into one list.
        var accessGroupIds = filter.Ids("AccessGroup.Id").Concat(filter.FastIds(FilterElements.AccessGroup)).ToList();
        if (accessGroupIds.Count > 0)
        {
            query = query.Where(a => a.AccessGroupId != null && accessGroupIds.Contains(a.AccessGroupId.Value));
        }

        return query;
    }

    public static Task<(List<Agent> Agents, long Total)> ListAsync(IMasterDatabaseFactory database, IMasterUser user,
        ListFilterBase? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take) =>
        database.QueryAsync<Agent, (List<Agent>, long)>(async query =>
        {
            var filtered = query.Filter(filter);
            // The default order Name, Id ends with the unique id, so agents with the same name
            // keep a stable order across pages. The total is counted on the filtered query before
            // paging.
            var agents = await filtered.Sort(sorters, Columns, "Name, Id").Page(skip, take).WithRelations().AsSplitQuery().ToListAsync();
            return (agents, await filtered.LongCountAsync());
        }, user: user);

    public static async IAsyncEnumerable<Agent> StreamAsync(IMasterDatabaseFactory database, IMasterUser user,
        ListFilterBase? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // With 1200 agents, the batches are 500, 500 and 200, and the short batch ends the stream.
        // With exactly 1000, a third query returns nothing and ends it.
        const int batch = 500;
        // The sorters are materialised once, so each batch reuses the same list instead of
        // enumerating the caller's sequence again.
        var sorting = sorters?.ToList();
        for (var skip = 0; ; skip += batch)
        {
            var (agents, _) = await ListAsync(database, user, filter, sorting, skip, batch);
            foreach (var agent in agents)
            {
                yield return agent;
            }

            if (agents.Count < batch)
            {
                yield break;
            }
        }
    }

    public static IQueryable<Agent> WithRelations(this IQueryable<Agent> query) =>
        query.Include(a => a.Host).Include(a => a.Detailed).Include(a => a.AccessGroup).Include(a => a.AgentGroups);

    public static AgentFacadeListAgentItem ToAgentItem(this Agent agent) => new()
    {
        Id = agent.Id,
        Name = agent.Name,
        IsConnect = agent.State == AgentState.Connected,
        IsReconnecting = agent.Action == AgentAction.Reconnecting,
        Action = agent.Action,
    };

    /// <summary>
    /// Groups are ordered by name, so every row lists them the same way.
    /// </summary>
    public static List<AgentGroupInfo> ToGroupInfos(this Agent agent) =>
        agent.AgentGroups.OrderBy(g => g.Name).Select(g => new AgentGroupInfo(g.Id, g.Name)).ToList();
}
