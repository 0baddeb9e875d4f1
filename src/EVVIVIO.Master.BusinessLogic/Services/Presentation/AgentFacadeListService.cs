/*
 * Maps agents for the facade screens. Lists and streams go through AgentQuery with the current
 * user, and each agent becomes an item with its state, access group and name-sorted groups.
 * Reading a single agent for editing is delegated to the agent list service.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

public class AgentFacadeListService : IAgentFacadeListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly IAgentListService _agentListService;

    public AgentFacadeListService(IMasterDatabaseFactory database, IMasterUser user, IAgentListService agentListService)
    {
        _database = database;
        _user = user;
        _agentListService = agentListService;
    }

    /// <summary>
    /// This overload passes no sorters, so AgentQuery falls back to its Name then Id order.
    /// </summary>
    public Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter filter) => ListAsync(filter, null, 0, 0);

    public async Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        var (agents, total) = await AgentQuery.ListAsync(_database, _user, filter, sorters, skip, take);
        return new ListItemsResult<AgentFacadeListItem> { Items = agents.Select(ToItem).ToList(), Total = total };
    }

    public async IAsyncEnumerable<AgentFacadeListItem> StreamAsync(AgentFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // AgentQuery reads in batches of 500, and each agent is mapped as it arrives.
        await foreach (var agent in AgentQuery.StreamAsync(_database, _user, filter, sorters))
        {
            yield return ToItem(agent);
        }
    }

    /// <summary>
    /// The agent list service applies the user's visibility and the not-found rule.
    /// </summary>
    public Task<AgentModelEdit> GetByIdAsync(long id) => _agentListService.GetByIdAsync(id);

    private static AgentFacadeListItem ToItem(Agent agent) => new()
    {
        Id = agent.Id,
        Agent = agent.ToAgentItem(),
        AccessGroup = agent.AccessGroup == null ? null! : new IdNameItem(agent.AccessGroup.Id, agent.AccessGroup.Name),
        AgentGroups = agent.ToGroupInfos(),
    };
}
