using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Lookup lists for forms whose choices depend on the selected access group.
/// </summary>
public interface IAccessGroupSelectListsService
{
    Task<List<RpaParameter>> GetRpaParametersAsync();

    Task<List<WorkQueue>> GetWorkQueuesAsync();

    Task<List<RpaProject>> GetProjectsAsync();

    Task<List<AgentGroup>> GetAgentGroupsAsync();
}
