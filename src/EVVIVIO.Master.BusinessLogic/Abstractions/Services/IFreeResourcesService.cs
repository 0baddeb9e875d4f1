namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Releases, at start-up, what a previous run left taken (agents, licences, locks).
/// </summary>
public interface IFreeResourcesService
{
    Task StartAsync();
}
