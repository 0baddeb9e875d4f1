/*
 * Tests data queues against the shared database. A failed item is retried as often as the queue's
 * retry limit allows and then fails for good, and an agent may enqueue to and dequeue from only
 * the queues of its own access group. InsertAsync initialises the database, stores one entity in
 * its own transaction and returns it, so later steps can use its Id.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Services;

[Collection("Database")]
public class QueuesTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    private async Task<T> InsertAsync<T>(T entity) where T : class
    {
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(entity);
            await db.CommitAsync();
        });
        return entity;
    }

    [Fact]
    public async Task AFailedItemIsRetriedWhileTheQueueHasRetriesLeftThenFails()
    {
        // One retry is allowed: the first failure queues the item again, and the second fails it.
        var queue = await InsertAsync(new DataQueue { Name = "retry-queue", UseRetries = true, MaxRetries = 1 });
        var service = new DataQueuesService(Factory, TestUser.Create(true));
        var pushed = await service.PushElementToQueue(queue.Name, new DataQueueItemModelNew("payload"));

        var first = await service.GetElementFromQueue(queue.Name, new DataQueueItemParameters());
        // Confirming with false reports a failed run along with its message.
        await service.ConfirmQueueItemProcessFinish(new DataQueueItemConfirmModel(first!.Value.Key, false, "down"));
        var second = await service.GetElementFromQueue(queue.Name, new DataQueueItemParameters());
        await service.ConfirmQueueItemProcessFinish(new DataQueueItemConfirmModel(second!.Value.Key, false, "down again"));

        var items = await Factory.QueryAsync<DataQueueItem>(q => q.Where(i => i.DataQueueId == queue.Id).OrderBy(i => i.Id).ToListAsync());
        Assert.Equal(pushed.Key, first.Value.Key);
        // Each attempt leaves its own row: the original is marked Retried with no retry number,
        // and the retry row is Failed with retry number 1.
        Assert.Equal([(QueueItemStatus.Retried, (int?)null), (QueueItemStatus.Failed, 1)], items.Select(i => (i.Status, i.CurrentRetryNumber)));
        // With retries used up, the queue has nothing left to hand out.
        Assert.Null(await service.GetElementFromQueue(queue.Name, new DataQueueItemParameters()));
    }

    [Fact]
    public async Task AnAgentUsesOnlyTheQueuesOfItsAccessGroup()
    {
        var own = await InsertAsync(new AccessGroup { Name = "queue-group-own" });
        var other = await InsertAsync(new AccessGroup { Name = "queue-group-other" });
        var agent = await InsertAsync(new Agent { Name = "queue-agent", AccessGroupId = own.Id });
        await InsertAsync(new DataQueue { Name = "own-queue", AccessGroupId = own.Id });
        await InsertAsync(new DataQueue { Name = "other-queue", AccessGroupId = other.Id });
        var hub = new DataQueueHubService(Factory);

        // The agent belongs to the own group, which also owns own-queue.
        await hub.EnqueueAsync("own-queue", new DataQueueItemModelNew("mine"), agent.Id);

        // Enqueueing to a queue of another group throws NotAuthorizedException.
        await Assert.ThrowsAsync<NotAuthorizedException>(() => hub.EnqueueAsync("other-queue", new DataQueueItemModelNew("theirs"), agent.Id));
        // Dequeue returns the only item placed in own-queue; the refused enqueue added nothing.
        Assert.Equal("mine", (await hub.DequeueAsync("own-queue", new DataQueueItemParameters(), agent.Id, CancellationToken.None))!.Value.Value);
    }
}
