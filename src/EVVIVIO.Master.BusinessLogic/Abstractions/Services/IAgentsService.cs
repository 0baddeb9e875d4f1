using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAgentsService
{
    /// <param name="detailed">Also load the agent's detailed data (credentials, screen size).</param>
    Task<Agent?> GetAgentByIdAsync(long id, bool detailed = true);

    Task<Agent[]> GetAvailableAgentsAsync();

    Task<Agent?> GetAgentByCredentialNameAndHostIdAsync(string credentialName, long hostId);

    Task<Agent?> GetAgentByKeyAndHostIdAsync(long hostId, Guid key);
}
