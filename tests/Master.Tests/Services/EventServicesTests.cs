/*
 * Tests event handling against the shared test database. Subscriptions are found by the entity id
 * and the message they observe, and only a failed event log can be retried. A new item in a
 * watched data queue must call an HTTP handler from start to end. FactoryAsync makes sure the
 * schema exists before a test uses the database factory. The end-to-end test builds its own
 * container with the event handling registrations, listens on a local port for the handler's
 * request, and polls the event log until the event is completed.
 */
using System.Net;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Bootstrap;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.EventHandling.Services;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using Master.Common;
using Master.Tests.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Services;

[Collection("Database")]
public class EventServicesTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Every test calls this first, because it may run before the database has a schema.
    /// </summary>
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
        // Fake answers the property getters by their get_ method names; only Login and IsAdmin are
        // given.
        var user = Fake<IMasterUser>.With(new() { ["get_Login"] = _ => "admin", ["get_IsAdmin"] = _ => true });
        var service = new EventSubscriptionService(factory, new EventBus(factory, NullLogger<EventBus>.Instance), user, new DateTimeProvider());
        // A random id of one million or more, so it is unlikely to match other rows; entityId - 1
        // is then still positive for the lookup below.
        var entityId = Random.Shared.NextInt64(1_000_000, long.MaxValue);

        var created = await service.CreateAsync(new EventSubscriptionModelNew
        {
            Name = "on queue change", InternalEventMessageName = "DataQueueStateChangedMessage", HandlerType = EventHandlerTypes.Http,
            ObservableEntityId = entityId.ToString(), ObservableEntityStatus = 0, ActionEntityId = "7", IsActive = true,
        });

        Assert.Equal((entityId.ToString(), "7"), (created.ObservableEntityId, created.ActionEntityId));
        // The keys are subscription ids, and only the new one may match this entity and message.
        Assert.Equal([created.Id], (await service.ListSubscriptionsByUsedEntityIdAsync(entityId, "DataQueueStateChangedMessage")).Keys);
        // The same entity with another message, and the neighbouring entity with the same message,
        // must both find nothing.
        Assert.Empty(await service.ListSubscriptionsByUsedEntityIdAsync(entityId, "WorkflowStateChangedMessage"));
        Assert.Empty(await service.ListSubscriptionsByUsedEntityIdAsync(entityId - 1, "DataQueueStateChangedMessage"));
    }

    [Fact]
    public async Task OnlyAFailedEventIsQueuedAgainAndItsFailedHandlersCountARetry()
    {
        var factory = await FactoryAsync();
        // The log starts Failed with an error and one failed handler log, which is the state that
        // a retry resets.
        var log = new EventLog { SystemEventTypeName = "WorkStateChangedMessage", Status = EventStatus.Failed, Error = "boom", CreatedOn = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db =>
        {
            var subscription = new EventSubscription { Name = "handler", InternalEventMessageName = "WorkStateChangedMessage" };
            // The subscription is inserted together with the log through the handler log's
            // navigation.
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
        // After the retry the log is Pending, so a second retry must be refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.RetryAsync(log.Id));
    }
    [Fact]
    public async Task ANewItemOfAWatchedQueueRunsTheSubscriptionsHttpHandlerAndLogsTheEvent()
    {
        await FactoryAsync();
        // The connection string is a default that the environment variables added after it can
        // override.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = "Host=localhost;Database=master_tests;Username=master;Password=master",
        }).AddEnvironmentVariables().Build();
        // The provider lives only for this test, and await using disposes it and what
        // AddEventHandling registered.
        await using var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration).AddHttpClient()
            .AddAppDatabases(configuration).RegisterDbFactory(configuration).AddEventHandling().BuildServiceProvider();
        var factory = services.GetRequiredService<IMasterDatabaseFactory>();
        var user = Fake<IMasterUser>.With(new() { ["get_Login"] = _ => "admin", ["get_IsAdmin"] = _ => true });
        var queue = new DataQueue { Name = "watched-" + Guid.NewGuid() };
        await factory.RunInTransactionAsync(async db => { db.Insert(queue); await db.CommitAsync(); });
        using var listener = new HttpListener();
        // Next excludes its upper bound, so the port lies between 20000 and 29999 on the loopback
        // address.
        var port = Random.Shared.Next(20000, 30000);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var subscriptions = new EventSubscriptionService(factory, services.GetRequiredService<IEventBus>(), user, new DateTimeProvider());
        await subscriptions.CreateAsync(new EventSubscriptionModelNew
        {
            Name = "new item hook", InternalEventMessageName = "DataQueueStateChangedMessage", HandlerType = EventHandlerTypes.Http, IsActive = true,
            ObservableEntityId = queue.Id.ToString(), ObservableEntityStatus = (int)QueueItemStatus.New, ActionEntityId = "0",
            HandlerConfiguration = new() { ["ActionParameters"] = new[] { new EventActionParameterModel { Name = "Url", ParameterValue = $"http://127.0.0.1:{port}/hook" } } },
        });

        var item = new DataQueueItem { DataQueueId = queue.Id, Status = QueueItemStatus.New, CreationTime = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db => { db.Insert(item); await db.CommitAsync(); });
        // Waits at most 20 seconds for the handler's request; WaitAsync throws a TimeoutException
        // if none arrives.
        var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(20));
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        // Closing the response answers the handler's request.
        context.Response.Close();
        EventLog? log = null;
        // Polls at most 100 times with 100 ms between, about ten seconds; log stays null until an
        // event log for this item exists.
        for (var i = 0; i < 100 && log?.Status != EventStatus.Completed; i++)
        {
            await Task.Delay(100);
            log = await factory.QuerySingleAsync<EventLog>(q => q.Include(l => l.HandlerLogs).FirstOrDefaultAsync(l => l.RelatedEntityId == item.Id));
        }

        // The posted body must carry the new item's id.
        Assert.Contains($"\"DataQueueItemId\":{item.Id}", body);
        Assert.Equal(EventStatus.Completed, log!.Status);
        Assert.Equal(EventHandlerStatuses.Success, Assert.Single(log.HandlerLogs).Status);
    }
}
