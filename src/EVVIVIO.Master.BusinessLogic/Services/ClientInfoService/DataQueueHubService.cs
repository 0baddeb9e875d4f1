/*
 * Serves the data queue calls of a connected agent through a DataQueuesService that acts as the
 * system master user. Every method first resolves the queue it targets: by name, by id, or for an
 * item through that item's queue id. It then compares that queue's access group with the agent's
 * and forwards the call only when the check passes. Item-based calls cost one extra query to find
 * the item's queue. GetQueueItemApiDataAsync is forwarded without the check.
 */
using System.Linq.Expressions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;

/// <summary>
/// Data queue operations of a connected agent: it reaches only the queues of no access group or of
/// its own access group.
/// </summary>
public class DataQueueHubService : IDataQueueHubService
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly DataQueuesService _queues;

    public DataQueueHubService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
        // The inner service always runs as the system master user, so the agent rule of this class
        // is applied by CheckQueueAsync before each forwarded call.
        _queues = new DataQueuesService(factory, SystemMasterUser.Create());
    }

    public async Task<DataQueue?> GetQueueByNameAsync(string queueName, long agentId)
    {
        // If no queue has the name, no group is found, the check passes, and the inner service
        // decides the result.
        await CheckQueueAsync(q => q.Name == queueName, agentId);
        return await _queues.GetQueueByNameOrDefaultAsync(queueName);
    }

    public async Task<KeyValuePair<long, string>> EnqueueAsync(string queueName, DataQueueItemModelNew model, long agentId)
    {
        await CheckQueueAsync(q => q.Name == queueName, agentId);
        return await _queues.PushElementToQueue(queueName, model);
    }

    public async Task<KeyValuePair<long, string>> EnqueueDraftAsync(PushDraftQueueItemModel model, long agentId)
    {
        await CheckQueueAsync(q => q.Name == model.QueueName, agentId);
        return await _queues.PushDraftElementToQueue(model);
    }

    public async Task<KeyValuePair<long, string>?> DequeueAsync(string queueName, DataQueueItemParameters parameters, long agentId, CancellationToken cancellationToken)
    {
        await CheckQueueAsync(q => q.Name == queueName, agentId);
        // Cancellation is observed only between the access check and the dequeue; the dequeue call
        // itself receives no token.
        cancellationToken.ThrowIfCancellationRequested();
        return await _queues.GetElementFromQueue(queueName, parameters);
    }

    public Task<QueueItemApiData?> GetQueueItemApiDataAsync(long queueItemId) => _queues.GetQueueItemApiDataAsync(queueItemId);

    public async Task<List<QueueItemApiData>> GetByFiltersAsync(QueueItemsModelFilters filters, long agentId)
    {
        // Only filters.DataQueueId is checked, so an id that matches no queue passes the check.
        await CheckQueueAsync(q => q.Id == filters.DataQueueId, agentId);
        return await _queues.GetQueueItemsByFilters(filters);
    }

    public async Task<DataQueueItem> GetByIdAsync(long queueItemId, long agentId)
    {
        await CheckItemAsync(queueItemId, agentId);
        // CheckItemAsync has already thrown ItemNotFoundException for a missing item, so the
        // result is taken as non-null here.
        return (await _queues.GetQueueItemAsync(queueItemId))!;
    }

    public async Task UpdateAsync(DataQueueItem queueItem, long agentId)
    {
        // Only the id of the passed item is checked, so the access decision rests on the queue
        // stored for that id in the database.
        await CheckItemAsync(queueItem.Id, agentId);
        await _queues.UpdateQueueItem(queueItem);
    }

    public async Task<QueueItemStatus?> GetStatusAsync(long queueItemId, long agentId)
    {
        await CheckItemAsync(queueItemId, agentId);
        return await _queues.GetQueueItemStatus(queueItemId);
    }

    public async Task ConfirmProcessFinishAsync(DataQueueItemConfirmModel model, long agentId)
    {
        await CheckItemAsync(model.Id, agentId);
        await _queues.ConfirmQueueItemProcessFinish(model);
    }

    public async Task CancelAsync(long queueItemId, string? comment, long agentId)
    {
        await CheckItemAsync(queueItemId, agentId);
        await _queues.CancelQueueItem(queueItemId, comment);
    }

    public async Task SetCommentAsync(long queueItemId, string? comment, long agentId)
    {
        await CheckItemAsync(queueItemId, agentId);
        await _queues.SetCommentForElement(queueItemId, comment);
    }

    public async Task PostponeAsync(long queueItemId, DateTime postponeDate, int? priority, long agentId)
    {
        await CheckItemAsync(queueItemId, agentId);
        await _queues.PostponeElement(queueItemId, postponeDate, priority);
    }

    private async Task CheckItemAsync(long queueItemId, long agentId)
    {
        // The queue id is selected as nullable so that a missing item gives null and throws
        // ItemNotFoundException, rather than giving 0.
        var queueId = await _factory.QueryAsync<DataQueueItem, long?>(q => q.Where(i => i.Id == queueItemId).Select(i => (long?)i.DataQueueId).FirstOrDefaultAsync())
                      ?? throw new ItemNotFoundException($"Queue item {queueItemId} not found");
        await CheckQueueAsync(q => q.Id == queueId, agentId);
    }

    /// <exception cref="NotAuthorizedException">the queue belongs to another access group than the agent's</exception>
    private async Task CheckQueueAsync(Expression<Func<DataQueue, bool>> match, long agentId)
    {
        // An agent without a row or without an access group gives null, and such an agent may then
        // use only queues with no access group.
        var agentGroupId = await _factory.QueryAsync<Agent, long?>(q => q.Where(a => a.Id == agentId).Select(a => a.AccessGroupId).FirstOrDefaultAsync());
        // Every queue matching the predicate is loaded, so a name shared by several queues must
        // pass for all of them.
        var queueGroups = await _factory.QueryAsync<DataQueue, List<long?>>(q => q.Where(match).Select(d => d.AccessGroupId).ToListAsync());
        // A queue without an access group is open to every agent, while a group-bound queue needs
        // the agent's own group. Example: an agent in group 3 is refused a queue of group 5 but
        // may use queues of group 3 or of no group.
        if (queueGroups.Any(g => g != null && g != agentGroupId))
        {
            throw new NotAuthorizedException($"Agent {agentId} may not use this data queue.");
        }
    }
}
