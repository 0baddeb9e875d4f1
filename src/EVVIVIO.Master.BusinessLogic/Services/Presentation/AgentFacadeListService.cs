using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

public class AgentFacadeListService : IAgentFacadeListService
{
    private const int StreamBatch = 500;

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly IAgentListService _agentListService;

    public AgentFacadeListService(IMasterDatabaseFactory database, IMasterUser user, IAgentListService agentListService)
    {
        _database = database;
        _user = user;
        _agentListService = agentListService;
    }

    public Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter filter) => ListAsync(filter, null, 0, 0);

    public Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take) =>
        _database.QueryAsync<Agent, ListItemsResult<AgentFacadeListItem>>(async query =>
        {
            var filtered = query.Filter(filter);
            var agents = await filtered.Sort(sorters, AgentQuery.Columns, "Name, Id").Page(skip, take).WithRelations().AsSplitQuery().ToListAsync();
            return new ListItemsResult<AgentFacadeListItem> { Items = agents.Select(ToItem).ToList(), Total = await filtered.LongCountAsync() };
        }, user: _user);

    public async IAsyncEnumerable<AgentFacadeListItem> StreamAsync(AgentFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        var sorting = sorters?.ToList();
        for (var skip = 0; ; skip += StreamBatch)
        {
            var page = await ListAsync(filter, sorting, skip, StreamBatch);
            foreach (var item in page.Items)
            {
                yield return item;
            }

            if (page.Items.Count < StreamBatch)
            {
                yield break;
            }
        }
    }

    public Task<AgentModelEdit> GetByIdAsync(long id) => _agentListService.GetByIdAsync(id);

    private static AgentFacadeListItem ToItem(Agent agent) => new()
    {
        Id = agent.Id,
        Agent = agent.ToAgentItem(),
        AccessGroup = agent.AccessGroup == null ? null! : new IdNameItem(agent.AccessGroup.Id, agent.AccessGroup.Name),
        AgentGroups = agent.ToGroupInfos(),
    };
}
