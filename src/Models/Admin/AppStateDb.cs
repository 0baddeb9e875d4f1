/*
 * Keeps a signed-in user's settings in memory and maps them to and from the nav bar model.
 * Initialize loads them once from the settings service, or creates empty ones when none exist.
 * Initialize must run before the other members. With a user id, the collapsed state is read from
 * the cached settings and saved both to the service and to local storage; without one, only the
 * navCollapsed local storage key is used.
 */
using Blazored.LocalStorage;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Admin;

public class AppStateDb(ILocalStorageService localStorage, IUserSettingsService userSettingsService, IMapper mapper) : IAppState
{
    private UserSettings _userSettings = null;
    private Guid? _userId;

    public event Action OnNavBarSettingsChange;

    public async Task Initialize(Guid? userId)
    {
        _userId = userId;
        if (userId.HasValue)
            _userSettings = await userSettingsService.GetUserSettingsAsync(userId.Value)
                            ?? new UserSettings { UserId = userId.Value };
    }

    public Task<UserNavBarSettings> GetNavBarSettings()
        => Task.FromResult(_userSettings == null ? null : mapper.Map<UserNavBarSettings>(_userSettings));

    public Task SetNavBarSettings(UserNavBarSettings settings)
    {
        // Replaces the whole cached settings object with the one mapped from the nav bar model,
        // before saving it and notifying listeners.
        _userSettings = mapper.Map<UserSettings>(settings);
        userSettingsService.AddOrUpdateAsync(_userSettings);
        NotifyNavBarSettingsChange();
        return Task.CompletedTask;
    }

    private void NotifyNavBarSettingsChange() => OnNavBarSettingsChange?.Invoke();

    public async Task<bool> GetNavBarCollapsedStateAsync()
    {
        if (_userId is not null)
            return _userSettings.NavBarCollapsed;

        var containsKey = await localStorage.ContainKeyAsync("navCollapsed");
        if (!containsKey)
            return false;

        var value = await localStorage.GetItemAsync<string>("navCollapsed");
        return bool.TryParse(value, out var result) && result;
    }

    public async Task SetNavBarCollapsedStateAsync(bool navBarCollapsed)
    {
        if (_userId is not null)
        {
            _userSettings.NavBarCollapsed = navBarCollapsed;
            await userSettingsService.AddOrUpdateAsync(_userSettings);
        }

        await localStorage.SetItemAsStringAsync("navCollapsed", navBarCollapsed.ToString());
    }
}
