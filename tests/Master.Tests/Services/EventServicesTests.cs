using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.EventHandling.Services;
using Master.Common;
using Master.Tests.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Services;

[Collection("Database")]
public class EventServicesTests(DatabaseFixture fixture)
{
    private async Task<IMasterDatabaseFactory> FactoryAsync()
    {
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        return fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
    }

    [Fact]
    public async Task ASubscriptionIsFoundByTheEntityAndTheMessageItObserves()
    {
        var factory = await FactoryAsync();
        var user = Fake<IMasterUser>.With(new() { ["get_Login"] = _ => "admin", ["get_IsAdmin"] = _ => true });
        var service = new EventSubscriptionService(factory, new EventBus(factory, NullLogger<EventBus>.Instance), user, new DateTimeProvider());
        var entityId = Random.Shared.NextInt64(1_000_000, long.MaxValue);

        var created = await service.CreateAsync(new EventSubscriptionModelNew
        {
            Name = "on queue change", InternalEventMessageName = "DataQueueStateChangedMessage", HandlerType = EventHandlerTypes.Http,
            ObservableEntityId = entityId.ToString(), ObservableEntityStatus = 0, ActionEntityId = "7", IsActive = true,
        });

        Assert.Equal((entityId.ToString(), "7"), (created.ObservableEntityId, created.ActionEntityId));
        Assert.Equal([created.Id], (await service.ListSubscriptionsByUsedEntityIdAsync(entityId, "DataQueueStateChangedMessage")).Keys);
        Assert.Empty(await service.ListSubscriptionsByUsedEntityIdAsync(entityId, "WorkflowStateChangedMessage"));
        Assert.Empty(await service.ListSubscriptionsByUsedEntityIdAsync(entityId - 1, "DataQueueStateChangedMessage"));
    }

    [Fact]
    public async Task OnlyAFailedEventIsQueuedAgainAndItsFailedHandlersCountARetry()
    {
        var factory = await FactoryAsync();
        var log = new EventLog { SystemEventTypeName = "WorkStateChangedMessage", Status = EventStatus.Failed, Error = "boom", CreatedOn = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db =>
        {
            var subscription = new EventSubscription { Name = "handler", InternalEventMessageName = "WorkStateChangedMessage" };
            log.HandlerLogs.Add(new EventHandlerLog { EventSubscription = subscription, Status = EventHandlerStatuses.Failed, StartedDate = DateTime.UtcNow });
            db.Insert(log);
            await db.CommitAsync();
        });
        var service = new EventLogService(factory);

        await service.RetryAsync(log.Id);

        var retried = await service.GetByIdAsync(log.Id);
        Assert.Equal(EventStatus.Pending, retried.Status);
        Assert.Null(retried.Error);
        Assert.Equal(1, retried.HandlerLogs.Single().RetryCount);
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.RetryAsync(log.Id));
    }
}
