using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads robot project packages: a zip archive whose manifest "project.json" may list its
/// dependencies ("dependencies", an object or array).
/// </summary>
public class EvvivioProjectService : IEvvivioProjectService
{
    public async Task<bool> HasDependenciesAsync(Stream stream, ArchiveType archiveType)
    {
        if (archiveType != ArchiveType.Zip)
        {
            return false;
        }

        using var manifest = await ZipService.ZipService.ReadManifestAsync(stream);
        if (manifest == null || !manifest.RootElement.TryGetProperty("dependencies", out var dependencies))
        {
            return false;
        }

        return dependencies.ValueKind switch
        {
            JsonValueKind.Object => dependencies.EnumerateObject().Any(),
            JsonValueKind.Array => dependencies.GetArrayLength() > 0,
            _ => false,
        };
    }

    /// <summary>
    /// Reading the parameters needs the format of the robots' entry point files, which is not part
    /// of this program yet.
    /// </summary>
    public Task<ProjectParametersModel?> GetParametersAsync(Stream stream, string entryPoint)
    {
        throw new NotImplementedException();
    }
}
