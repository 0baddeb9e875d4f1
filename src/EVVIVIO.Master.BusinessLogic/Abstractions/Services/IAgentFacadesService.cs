using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAgentFacadesService
{
    /// <summary>
    /// The agent with the given id; throws when there is none.
    /// </summary>
    Task<Agent> GetByAgentIdAsync(long agentId);
}
