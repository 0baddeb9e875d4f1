using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// The users signed in now (on every node in cluster mode).
/// </summary>
public class ActiveUserWidgetService : IActiveUserWidgetService
{
    private readonly ISignInStateService _signInStateService;

    public ActiveUserWidgetService(ISignInStateService signInStateService)
    {
        _signInStateService = signInStateService;
    }

    public async Task<int> GetActiveUsersCount() => (await _signInStateService.GetAllLoginUsers()).Distinct().Count();
}
