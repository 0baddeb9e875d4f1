/*
 * Per-user application state: Initialize takes an optional user id, navbar settings and collapsed
 * state are read and written asynchronously, and subscribers hear changes through
 * OnNavBarSettingsChange.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.Admin;

public interface IAppState
{
    event Action OnNavBarSettingsChange;

    Task Initialize(Guid? userId);
    Task<UserNavBarSettings> GetNavBarSettings();
    Task SetNavBarSettings(UserNavBarSettings settings);

    Task<bool> GetNavBarCollapsedStateAsync();
    Task SetNavBarCollapsedStateAsync(bool navBarCollapsed);
}
