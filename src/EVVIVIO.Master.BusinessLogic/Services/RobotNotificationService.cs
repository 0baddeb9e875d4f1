using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Mails about robot errors to the address set on an agent, when the setting turns them on.
/// </summary>
public class RobotNotificationService : IRobotNotificationService
{
    private readonly ISettingsService _settingsService;

    public RobotNotificationService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public async Task<bool> IsErrorNotificationEnabledAsync() =>
        bool.TryParse(await _settingsService.GetSettingsRecordAsync(SettingType.NotifyAboutRobotErrors), out var enabled) && enabled;

    /// <summary>
    /// Whether the agent's chosen statuses include the work status (the flags are named as the
    /// work statuses they stand for).
    /// </summary>
    public bool IsNotificationNeeded(NotificationStatus notificationStatuses, WorkStatus workStatus) =>
        Enum.TryParse<NotificationStatus>(workStatus.ToString(), out var status) && notificationStatuses.HasFlag(status);

    public Task SendRobotErrorNotificationAsync(long workItemId, Agent agent, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }
}
