using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// RPA parameters as a connected agent reads and writes them; only parameters the agent may use.
/// </summary>
public interface IRpaParameterHubService
{
    Task<string> GetValueById(long dataId, long agentId);

    Task<string?> GetValueByKey(string key, long agentId);

    Task<string> GetCredentialById(long dataId, long agentId);

    Task<string?> GetCredentialByKey(string key, long agentId);

    Task UpdateByIdAsync(long dataId, long agentId, string value, string? description = null, DataType? type = null);

    Task UpdateOrCreateByKeyAsync(string key, long agentId, string value, string? description = null, DataType? type = null);
}
