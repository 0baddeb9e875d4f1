using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Tells subscribed browsers about agent connection changes.
/// </summary>
public interface IAgentNotificationsService
{
    Task NotifyAgentsStatusChangedAsync(ConnectionState connectionState);

    Task NotifyAgentWaitReconnectingAsync(Agent agent);
}
