using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Only registered so far (nothing in the tree calls it); its members come with its callers.
/// </summary>
public class CancellationService : ICancellationService
{
}
