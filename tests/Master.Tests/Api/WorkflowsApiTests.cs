/*
 * Runs the V2 workflow, work item and event subscription controllers as an administrator, mostly
 * over the shared database. Workflow tests use the real list service, with the activity registry
 * and runner from AddElsaProcess and a user cache. The work item test inserts its own rows and
 * cancels one item twice. Subscription tests either capture what the controller hands a stubbed
 * service, or store through the real EventSubscriptionService and read it back. Every controller
 * gets an empty HttpContext through WithContext and the one shared Mapper.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;
using EVVIVIO.Master.BusinessLogic.Cache;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Contracts.Requests.V2.WorkItems;
using EVVIVIO.Master.Contracts.Requests.V2.Workflows;
using EVVIVIO.Master.Contracts.Responses.V2.WorkItems;
using EVVIVIO.Master.Contracts.Responses.V2.Workflows;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.Master.EventHandling.Services;
using Master.Models.EventHandling.Response;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using Master.Api.Validators;
using EVVIVIO.Master.Workflows.Core.Engine;
using Master.Api.Controllers.V2;
using Master.Api.Mappings;
using Master.Tests.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.FeatureManagement;

namespace Master.Tests.Api;

/// <summary>
/// The V2 workflows and work items endpoints over the database, as an administrator calls them.
/// </summary>
[Collection("Database")]
public class WorkflowsApiTests(DatabaseFixture fixture)
{
    /// <summary>
    /// One mapper holding all three API profiles serves every controller in this class.
    /// </summary>
    private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
    {
        cfg.AddProfile<WorkflowApiMappingProfile>();
        cfg.AddProfile<WorkItemsApiMappingProfile>();
        cfg.AddProfile<EventHandlingApiMappingProfile>();
    }).CreateMapper();

    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// A new ControllerContext has no HttpContext, so each controller gets an empty
    /// DefaultHttpContext before any action runs.
    /// </summary>
    private static T WithContext<T>(T controller) where T : ControllerBase
    {
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() };
        return controller;
    }

    private async Task InitializeAsync()
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
    }

    [Fact]
    public async Task ACreatedWorkflowIsReadBackWithItsNameAndNoRun()
    {
        await InitializeAsync();
        var user = WorkTests.TestUser.Create(true);
        // A private service provider supplies ActivityRegistry and WorkflowRunner. It holds the
        // shared factory as a singleton and uses an empty configuration.
        var provider = new ServiceCollection().AddLogging().AddSingleton(Factory).AddElsaProcess(new ConfigurationBuilder().Build()).BuildServiceProvider();
        // The cache wraps a fresh MemoryCache, so entries cached by other tests cannot leak into
        // this one.
        var cache = new MasterUserCacheService(new MemoryCacheService<MasterUserCache>(new MemoryCache(new MemoryCacheOptions())), Factory);
        var service = new WorkflowListService(Factory, user, provider.GetRequiredService<ActivityRegistry>(), provider.GetRequiredService<WorkflowRunner>(), cache);
        var controller = WithContext(new WorkflowsApiNewController(service, Mapper, Fake<IAuditService>.With(new()), user,
            Fake<IFeatureManager>.With(new()), cache, Fake<IAccessGroupsService>.With(new())));
        // The Guid suffix makes the name unique, so the search below lists only this workflow.
        var name = "api-wf-" + Guid.NewGuid();

        // The create result is read as any ObjectResult, so a non-200 object result carrying the
        // details body also passes.
        var created = (WorkflowDetailsResponse)((ObjectResult)await controller.Create(new WorkflowCreateRequest { Name = name, Description = "made by the API" }, null)).Value!;
        var read = (WorkflowDetailsResponse)((OkObjectResult)await controller.GetById((int)created.Id)).Value!;
        var listed = (WorkflowListResponse)((OkObjectResult)await controller.List(new WorkflowListRequest { SearchTerm = name })).Value!;

        Assert.Equal(name, read.Name);
        Assert.Equal("made by the API", read.Description);
        // A workflow that has never run has no last status.
        Assert.Null(read.LastStatus);
        Assert.Equal(created.Id, Assert.Single(listed.Items).Id);
    }

    [Fact]
    public async Task WorkItemsAreListedByWorkDefinitionAndOnlyAWaitingOneIsCancelled()
    {
        await InitializeAsync();
        var user = WorkTests.TestUser.Create(true);
        var queue = new WorkQueue { Name = "api-wi-queue" };
        var project = new RpaProject { Name = "api-wi-project" };
        // Queue, definition and project are attached as navigation objects and written together
        // with the items. Their ids are read after the commit.
        var definition = new WorkDefinition { Name = "api-wi-" + Guid.NewGuid(), Project = project };
        var item = new WorkItem { WorkQueue = queue, WorkDefinition = definition, WorkStatus = WorkStatus.New };
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(item);
            // The second item shares queue and project but has its own definition, so listing by
            // the first definition's id must leave it out.
            db.Insert(new WorkItem { WorkQueue = queue, WorkDefinition = new WorkDefinition { Name = "api-wi-other", Project = project } });
            await db.CommitAsync();
        });
        // The definitions stub returns this definition for any id. The authorization stub always
        // succeeds, so access checks never block the calls.
        var definitions = Fake<IWorkDefinitionListService>.With(new() { ["GetDefinitionByIdAsync"] = _ => Task.FromResult<WorkDefinition?>(definition) });
        var authorization = Fake<IAuthorizationService>.With(new() { ["AuthorizeAsync"] = _ => Task.FromResult(AuthorizationResult.Success()) });
        // UserWorksService gets null! for two dependencies, which cancelling a New item must not
        // touch. WorkTests.WorkEvents supplies its event dependency.
        var controller = WithContext(new WorkItemsApiController(new WorkItemsListService(Factory, user), definitions,
            new UserWorksService(Factory, user, null!, null!, new Master.Common.DateTimeProvider(), WorkTests.WorkEvents()), Mapper, authorization, Fake<IAuditService>.With(new()), user,
            Fake<IFeatureManager>.With(new()), Fake<IAccessGroupsService>.With(new()), NullLogger<WorkItemsApiController>.Instance));

        var listed = (WorkItemListResponse)((OkObjectResult)await controller.List(new WorkItemListRequest { WorkDefinitionId = definition.Id })).Value!;
        // The first cancel moves the New item to Aborted. The second finds it no longer waiting
        // and must be refused with a BadRequest.
        var cancelled = await controller.CancelWorkItem(item.Id);
        var again = await controller.CancelWorkItem(item.Id);

        var row = Assert.Single(listed.Items);
        Assert.Equal((item.Id, WorkStatusResponse.New, queue.Name), (row.Id, row.WorkStatus, row.Queue!.Name));
        // Total counts only the items of the requested definition, not everything in the queue.
        Assert.Equal(1, listed.Total);
        Assert.IsType<OkObjectResult>(cancelled);
        Assert.IsType<BadRequestObjectResult>(again);
        Assert.Equal(WorkStatus.Aborted, (await Factory.GetByIdAsync<WorkItem>(item.Id))!.WorkStatus);
    }

    [Fact]
    public async Task ASubscriptionToAJobsWorkItemsListensToWorkStatesAndRefusesAStatusOutsideThem()
    {
        // Collects each model handed to CreateAsync, so the test can see which internal message
        // name the controller chose.
        var stored = new List<EventSubscriptionModelNew>();
        var subscriptions = Fake<IEventSubscriptionService>.With(new()
        {
            ["CreateAsync"] = a =>
            {
                var model = (EventSubscriptionModelNew)a[0];
                stored.Add(model);
                // The reply echoes the name and message name; its id is only a placeholder for the
                // response.
                return Task.FromResult(new EventSubscriptionModelEdit { Id = 9, Name = model.Name, InternalEventMessageName = model.InternalEventMessageName });
            },
        });
        var controller = WithContext(new EventSubscriptionsApiController(Mapper, subscriptions, Fake<IEventSubscriptionListService>.With(new()),
            new EventSubscriptionCreateRequestValidator(), new EventSubscriptionUpdateRequestValidator(), NullLogger<EventSubscriptionsApiController>.Instance,
            Fake<IAuditService>.With(new()), WorkTests.TestUser.Create(true), Fake<IFeatureManager>.With(new()), Fake<IAccessGroupsService>.With(new())));
        // The work status travels as its integer value in ObservableEntityStatus, with a
        // DataQueueWork entity and an Http handler.
        EventSubscriptionCreateRequest Request(WorkStatus status) => new()
        {
            Name = "on failure", ObservableEntityType = ObservableEntityTypes.DataQueueWork, ObservableEntityId = "4",
            ObservableEntityStatus = (int)status, HandlerType = EventHandlerActionTypes.Http, ActionEntityId = "5",
        };

        var created = await controller.Create(Request(WorkStatus.Failed), null);

        Assert.IsType<OkObjectResult>(created);
        // For DataQueueWork entities the controller subscribes to WorkStateChangedMessage.
        Assert.Equal("WorkStateChangedMessage", Assert.Single(stored).InternalEventMessageName);
        // WorkStatus.None is outside the statuses this entity type watches. The controller throws
        // ArgumentException instead of returning a BadRequest.
        await Assert.ThrowsAsync<ArgumentException>(() => controller.Create(Request(WorkStatus.None), null));
    }

    /// <summary>
    /// Builds the same controller as the capturing test, but over whichever subscription service is
    /// passed in.
    /// </summary>
    private EventSubscriptionsApiController SubscriptionsController(IEventSubscriptionService service) =>
        WithContext(new EventSubscriptionsApiController(Mapper, service, Fake<IEventSubscriptionListService>.With(new()),
            new EventSubscriptionCreateRequestValidator(), new EventSubscriptionUpdateRequestValidator(), NullLogger<EventSubscriptionsApiController>.Instance,
            Fake<IAuditService>.With(new()), WorkTests.TestUser.Create(true), Fake<IFeatureManager>.With(new()), Fake<IAccessGroupsService>.With(new())));

    /// <summary>
    /// The real service stores through the shared factory and publishes through an EventBus on the
    /// same factory.
    /// </summary>
    private EventSubscriptionService StoredSubscriptions() =>
        new(Factory, new EventBus(Factory, NullLogger<EventBus>.Instance), WorkTests.TestUser.Create(true), new Master.Common.DateTimeProvider());

    [Fact]
    public async Task SubscriptionsThatStartWorkOrAWorkflowAreStoredAndReadBackWithTheirKind()
    {
        await InitializeAsync();
        var controller = SubscriptionsController(StoredSubscriptions());

        // The target id is the largest long, so the create succeeds only if storage accepts the
        // full long range. The round trip then compares just the handler kind.
        async Task<EventHandlerActionTypes> RoundTripAsync(EventHandlerActionTypes kind)
        {
            var created = (EventSubscriptionDetailsResponse)((ObjectResult)await controller.Create(new EventSubscriptionCreateRequest
            {
                Name = "kind " + kind, ObservableEntityType = ObservableEntityTypes.Workflow, ObservableEntityId = "3",
                ObservableEntityStatus = 13, HandlerType = kind, ActionEntityId = long.MaxValue.ToString(),
            }, null)).Value!;
            return ((EventSubscriptionDetailsResponse)((OkObjectResult)await controller.GetById(created.Id)).Value!).HandlerType;
        }

        // StartWorkItem and StartWorkflow are stored separately, so the read must not turn one
        // kind into the other.
        Assert.Equal(EventHandlerActionTypes.StartWorkItem, await RoundTripAsync(EventHandlerActionTypes.StartWorkItem));
        Assert.Equal(EventHandlerActionTypes.StartWorkflow, await RoundTripAsync(EventHandlerActionTypes.StartWorkflow));
    }

    [Fact]
    public async Task ASubscriptionKeepsItsWatchedEntityAndTargetAndTheScreensEntityTypesPass()
    {
        await InitializeAsync();
        var service = StoredSubscriptions();
        var controller = SubscriptionsController(service);
        // A random id of at least one million makes clashes unlikely, because the by-entity lookup
        // below counts every subscription on that id in the shared database.
        var queueId = Random.Shared.NextInt64(1_000_000, long.MaxValue);

        var created = (EventSubscriptionDetailsResponse)((ObjectResult)await controller.Create(new EventSubscriptionCreateRequest
        {
            Name = "on new item", ObservableEntityType = ObservableEntityTypes.DataQueue, ObservableEntityId = queueId.ToString(),
            ObservableEntityStatus = (int)DataQueueStatus.New, HandlerType = EventHandlerActionTypes.StartWorkItem, ActionEntityId = queueId.ToString(),
        }, null)).Value!;
        // A WorkDefinition subscription on the same id, with a work status, checks that this
        // entity type passes validation.
        var onWork = await controller.Create(new EventSubscriptionCreateRequest
        {
            Name = "on failed work", ObservableEntityType = ObservableEntityTypes.WorkDefinition, ObservableEntityId = queueId.ToString(),
            ObservableEntityStatus = (int)WorkStatus.Failed, HandlerType = EventHandlerActionTypes.StartWorkItem, ActionEntityId = queueId.ToString(),
        }, null);
        var read = (EventSubscriptionDetailsResponse)((OkObjectResult)await controller.GetById(created.Id)).Value!;

        // The status sent as DataQueueStatus.New is expected back as 0, with the watched id and
        // target id unchanged.
        Assert.Equal((ObservableEntityTypes.DataQueue, queueId.ToString(), (int?)0, queueId.ToString()),
            (read.ObservableEntityType, read.ObservableEntityId, read.ObservableEntityStatus, read.ActionEntityId));
        // Any object result is accepted, so this only proves the create was not refused by an
        // exception.
        Assert.IsAssignableFrom<ObjectResult>(onWork);
        // Looking up by the queue id with DataQueueStateChangedMessage must return only the data
        // queue subscription, not the WorkDefinition one that uses the same id.
        Assert.Equal([created.Id], (await service.ListSubscriptionsByUsedEntityIdAsync(queueId, "DataQueueStateChangedMessage")).Keys);
    }
}
