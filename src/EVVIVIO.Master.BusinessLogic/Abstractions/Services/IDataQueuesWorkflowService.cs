using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Data queue items as workflow activities put and take them.
/// </summary>
public interface IDataQueuesWorkflowService
{
    /// <summary>
    /// Adds a new item to the queue and gives its id.
    /// </summary>
    Task<long> PushAsync(long dataQueueId, string? data, string? reference, int priority);

    /// <summary>
    /// Takes the next new item of the queue (highest priority, then oldest; postponed items once
    /// their date has come) into processing, or gives null when there is none.
    /// </summary>
    Task<DataQueueItem?> TakeNextAsync(long dataQueueId);
}
