/*
 * Lists agents either as one skip/take page or as an async stream ordered by optional sorters. It
 * also loads one agent's edit model by id; that return type is not nullable.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Agents as the read-only agent screens and the V2 API list and show them.
/// </summary>
public interface IAgentFacadeListService
{
    /// <summary>
    /// This overload takes only a filter, which must not be null, and has no separate sorter or
    /// paging arguments.
    /// </summary>
    Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter filter);

    Task<ListItemsResult<AgentFacadeListItem>> ListAsync(
        AgentFacadeListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<AgentFacadeListItem> StreamAsync(AgentFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task<AgentModelEdit> GetByIdAsync(long id);
}
