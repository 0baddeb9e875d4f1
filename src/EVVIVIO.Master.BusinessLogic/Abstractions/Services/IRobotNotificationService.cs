using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Mails about robot errors to the addresses set on an agent.
/// </summary>
public interface IRobotNotificationService
{
    Task<bool> IsErrorNotificationEnabledAsync();

    bool IsNotificationNeeded(NotificationStatus notificationStatuses, WorkStatus workStatus);

    Task SendRobotErrorNotificationAsync(long workItemId, Agent agent, CancellationToken cancellationToken);
}
