/*
 * Contract exposing the master's version string, read-only.
 */
namespace EVVIVIO.Master.Common.Services.Abstractions;

public interface IMasterPreferencesService
{
    string MasterVersion { get; }
}
