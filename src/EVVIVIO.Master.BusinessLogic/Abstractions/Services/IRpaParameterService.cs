using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// RPA parameters as robots and the V1 API read and write them. A given agent id limits the
/// parameters to those the agent may use.
/// </summary>
public interface IRpaParameterService
{
    Task<List<RpaParameter>> ListByIdsArrAsync(IEnumerable<long> ids);

    /// <summary>
    /// The parameters of the access group; all of them when no group is given.
    /// </summary>
    Task<List<RpaParameter>> ListAsync(string? accessGroupName);

    Task<string> GetValueById(long dataId, long? agentId = null);

    Task<string?> GetValueByKey(string key, long? agentId = null);

    Task<string> GetCredentialById(long dataId, long? agentId = null);

    Task<string?> GetCredentialByKey(string key, long? agentId = null);

    Task UpdateByIdAsync(long dataId, string value, string? description = null, DataType? type = null);

    Task UpdateOrCreateByKeyAsync(string key, string value, string? description = null, DataType? type = null);
}
