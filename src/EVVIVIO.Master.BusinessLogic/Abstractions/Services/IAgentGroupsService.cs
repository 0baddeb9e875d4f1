using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAgentGroupsService
{
    Task<ListItemsResult<AgentGroupListItem>> ListAsync(
        AgentGroupsListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset,
        int skip,
        int take);

    /// <summary>
    /// Every agent group, or those of the given access group.
    /// </summary>
    Task<List<AgentGroup>> GetAllAsync(long? accessGroupId = null);

    Task<List<AgentGroup>> ListAgentGroupsByIdsAsync(List<long> ids);

    Task<AgentGroup?> GetByIdAsync(long id);

    Task<AgentGroup> CreateAsync(AgentGroup agentGroup);

    Task UpdateAsync(AgentGroup agentGroup);

    Task DeleteAsync(long id);

    /// <summary>
    /// The agents bound to the group, as id to name.
    /// </summary>
    Task<Dictionary<long, string>> GetBindedAgentsAsync(long agentGroupId);
}
