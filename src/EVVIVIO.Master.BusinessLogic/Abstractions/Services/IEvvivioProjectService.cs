using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Reads robot project packages.
/// </summary>
public interface IEvvivioProjectService
{
    /// <summary>
    /// Whether the package declares dependencies; reads the stream without rewinding it.
    /// </summary>
    Task<bool> HasDependenciesAsync(Stream stream, ArchiveType archiveType);

    /// <summary>
    /// The parameters of the entry point, or null when the package has none to read.
    /// </summary>
    Task<ProjectParametersModel?> GetParametersAsync(Stream stream, string entryPoint);
}
