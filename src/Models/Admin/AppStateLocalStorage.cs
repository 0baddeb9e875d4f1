/*
 * Keeps nav bar settings in browser local storage under NavBarSettings. The settings service is
 * the source when the stored copy is missing or belongs to another user. Initialize writes a fresh
 * copy for the given user, or defaults when there is none. The collapsed state lives only in the
 * navCollapsed key.
 */
using AutoMapper;
using Blazored.LocalStorage;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Admin;

public class AppStateLocalStorage(ILocalStorageService localStorage, IUserSettingsService userSettingsService, IMapper mapper) : IAppState
{
    private Guid? _userId;

    public event Action OnNavBarSettingsChange;

    public async Task Initialize(Guid? userId)
    {
        _userId = userId;

        var userSettings = userId.HasValue ? await userSettingsService.GetUserSettingsAsync(userId.Value) : new UserSettings();

        await localStorage.SetItemAsync("NavBarSettings", mapper.Map<UserNavBarSettings>(userSettings));
    }

    public async Task<UserNavBarSettings> GetNavBarSettings()
    {
        if (_userId is null)
            return new UserNavBarSettings();

        UserNavBarSettings settings = await localStorage.GetItemAsync<UserNavBarSettings>("NavBarSettings");

        // A copy whose UserId differs from the current user is reloaded from the service. The
        // result overwrites the stored copy, even when it is null.
        if (settings is not null && settings.UserId == _userId)
            return settings;

        var userSettings = await userSettingsService.GetUserSettingsAsync(_userId.Value);
        settings = userSettings is null ? null : mapper.Map<UserNavBarSettings>(userSettings);

        await localStorage.SetItemAsync("NavBarSettings", settings);

        return settings;
    }

    public async Task SetNavBarSettings(UserNavBarSettings settings)
    {
        // Saved only to local storage; the settings service is not called here.
        await localStorage.SetItemAsync("NavBarSettings", settings);

        NotifyNavBarSettingsChange();
    }

    private void NotifyNavBarSettingsChange() => OnNavBarSettingsChange?.Invoke();

    public async Task<bool> GetNavBarCollapsedStateAsync()
    {
        var containsKey = await localStorage.ContainKeyAsync("navCollapsed");
        if (!containsKey)
            return false;

        var value = await localStorage.GetItemAsync<string>("navCollapsed");
        // A missing or unparsable value gives false; the stored text is True or False, as written
        // by bool.ToString.
        return bool.TryParse(value, out var result) && result;
    }

    public async Task SetNavBarCollapsedStateAsync(bool navBarCollapsed)
    {
        await localStorage.SetItemAsStringAsync("navCollapsed", navBarCollapsed.ToString());
    }
}
