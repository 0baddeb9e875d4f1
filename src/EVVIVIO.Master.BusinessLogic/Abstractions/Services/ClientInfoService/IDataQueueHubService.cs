using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;

/// <summary>
/// Data queue operations called by agents over the agent hub; each checks the agent's access.
/// </summary>
public interface IDataQueueHubService
{
    Task<DataQueue?> GetQueueByNameAsync(string queueName, long agentId);

    /// <summary>
    /// Adds an item and returns its id and data.
    /// </summary>
    Task<KeyValuePair<long, string>> EnqueueAsync(string queueName, DataQueueItemModelNew model, long agentId);

    Task<KeyValuePair<long, string>> EnqueueDraftAsync(PushDraftQueueItemModel model, long agentId);

    /// <summary>
    /// Takes the next item for processing; null when there is none.
    /// </summary>
    Task<KeyValuePair<long, string>?> DequeueAsync(string queueName, DataQueueItemParameters parameters, long agentId, CancellationToken cancellationToken);

    Task<QueueItemApiData?> GetQueueItemApiDataAsync(long queueItemId);

    Task<List<QueueItemApiData>> GetByFiltersAsync(QueueItemsModelFilters filters, long agentId);

    Task<DataQueueItem> GetByIdAsync(long queueItemId, long agentId);

    Task UpdateAsync(DataQueueItem queueItem, long agentId);

    Task<QueueItemStatus?> GetStatusAsync(long queueItemId, long agentId);

    Task ConfirmProcessFinishAsync(DataQueueItemConfirmModel model, long agentId);

    Task CancelAsync(long queueItemId, string? comment, long agentId);

    Task SetCommentAsync(long queueItemId, string? comment, long agentId);

    Task PostponeAsync(long queueItemId, DateTime postponeDate, int? priority, long agentId);
}
