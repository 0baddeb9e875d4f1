/*
 * Reads a user's settings, which may be null, adds or updates a settings object, and removes
 * settings by user id.
 */
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserSettingsService
{
    Task<UserSettings?> GetUserSettingsAsync(Guid userId);

    Task AddOrUpdateAsync(UserSettings userSettings);

    Task RemoveAsync(Guid userId);
}
