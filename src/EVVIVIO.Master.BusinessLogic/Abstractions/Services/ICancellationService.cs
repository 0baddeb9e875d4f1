namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Only registered so far (nothing in the tree calls it); its members come with its callers.
/// </summary>
public interface ICancellationService
{
}
