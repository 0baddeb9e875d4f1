using EVVIVIO.Master.Common.Enums;
using Master.Models.EventHandling.Response;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;

/// <summary>
/// The log of received events and of their handling.
/// </summary>
public interface IEventLogService
{
    Task<EventLogDetailsResponse?> GetByIdAsync(long id);

    /// <summary>
    /// Queues a failed event to be handled again.
    /// </summary>
    Task RetryAsync(long id);

    /// <summary>
    /// Writes an event about the entity (such as a deleted project version) to the log.
    /// </summary>
    void Create(EventTypes eventType, object entity, CallerSide callerSide, string message);
}
