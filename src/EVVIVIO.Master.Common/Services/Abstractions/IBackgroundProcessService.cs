using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Records of long-running background processes (log clean-up, log deletion).
/// </summary>
public interface IBackgroundProcessService
{
    /// <param name="parameters">The settings of the process as JSON.</param>
    Task AddProcessAsync(BackgroundAction action, string parameters, string login, BackgroundProcessState state);

    /// <summary>
    /// The process of the given action still waiting to run, or null.
    /// </summary>
    Task<BackgroundProcess?> GetNewProcessAsync(BackgroundAction action);
}
