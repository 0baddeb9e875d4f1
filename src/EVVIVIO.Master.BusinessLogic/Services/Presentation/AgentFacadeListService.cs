using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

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

    public Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter filter) =>
        _database.QueryAsync<Agent, ListItemsResult<AgentFacadeListItem>>(async query =>
        {
            var agents = await query.Filter(filter).OrderBy(a => a.Name).ThenBy(a => a.Id).WithRelations().AsSplitQuery().ToListAsync();
            var items = agents.Select(a => new AgentFacadeListItem
            {
                Id = a.Id,
                Agent = a.ToAgentItem(),
                AccessGroup = a.AccessGroup == null ? null! : new IdNameItem(a.AccessGroup.Id, a.AccessGroup.Name),
                AgentGroups = a.ToGroupInfos(),
            }).ToList();
            return new ListItemsResult<AgentFacadeListItem> { Items = items, Total = items.Count };
        }, user: _user);

    public Task<AgentModelEdit> GetByIdAsync(long id) => _agentListService.GetByIdAsync(id);
}
