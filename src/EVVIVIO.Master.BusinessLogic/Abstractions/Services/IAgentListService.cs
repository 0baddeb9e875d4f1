using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAgentListService
{
    Task<ListItemsResult<AgentListItem>> ListAsync(
        AgentListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<AgentListItem> StreamAsync(AgentListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task<AgentModelEdit> GetByIdAsync(long id, bool detailed = false);

    /// <summary>
    /// The agent with the given machine key, or null.
    /// </summary>
    Task<Agent?> GetByKeyAsync(Guid key);

    /// <summary>
    /// Creates the agent and returns its id.
    /// </summary>
    Task<long?> CreateAsync(AgentModelNew model);

    Task UpdateAsync(AgentModelEdit model);

    Task DeleteByIdAsync(long id);
}
