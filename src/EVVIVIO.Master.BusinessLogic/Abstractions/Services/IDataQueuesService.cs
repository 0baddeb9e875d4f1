using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Data queues and their items as the V1 API, the item editor and the V2 API use them.
/// </summary>
public interface IDataQueuesService
{
    Task<DataQueue?> GetQueueByIdAsync(long id);

    Task<DataQueue?> GetQueueByNameAsync(string queueName);

    /// <summary>
    /// The queue of that name, or null when there is none (no error).
    /// </summary>
    Task<DataQueue?> GetQueueByNameOrDefaultAsync(string queueName);

    /// <summary>
    /// The item with its queue loaded, or null.
    /// </summary>
    Task<DataQueueItem?> GetQueueItemAsync(long id);

    Task UpdateQueueItem(DataQueueItem queueItem);

    /// <summary>
    /// Adds an item and returns its id and data.
    /// </summary>
    Task<KeyValuePair<long, string>> PushElementToQueue(string queueName, DataQueueItemModelNew model);

    Task<KeyValuePair<long, string>> PushDraftElementToQueue(PushDraftQueueItemModel model);

    /// <summary>
    /// Takes the next item for processing; null when there is none.
    /// </summary>
    Task<KeyValuePair<long, string>?> GetElementFromQueue(string queueName, DataQueueItemParameters parameters);

    Task<QueueItemApiData?> GetQueueItemApiDataAsync(long queueItemId);

    Task<List<QueueItemApiData>> GetQueueItemsByFilters(QueueItemsModelFilters filters);

    Task<QueueItemStatus?> GetQueueItemStatus(long id);

    Task ConfirmQueueItemProcessFinish(DataQueueItemConfirmModel model);

    Task CancelQueueItem(long id, string? comment);

    Task RetryTimedOutItem(long id, DateTime? postponeDate, DateTime? deadlineDate);

    Task SetCommentForElement(long id, string? comment);

    Task PostponeElement(long id, DateTime postponeDate, int? priority);

    Task ChangeElementStatusFromDraftToNewAsync(long queueItemId, Dictionary<string, object> inputData);
}
