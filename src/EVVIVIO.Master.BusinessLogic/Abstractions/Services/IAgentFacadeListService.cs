using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Agents as the V2 API lists and shows them.
/// </summary>
public interface IAgentFacadeListService
{
    Task<ListItemsResult<AgentFacadeListItem>> ListAsync(AgentFacadeListFilter filter);

    Task<AgentModelEdit> GetByIdAsync(long id);
}
