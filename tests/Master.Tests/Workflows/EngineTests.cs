/*
 * Runs saved workflow schemas end to end against the shared test database and checks the outcome
 * through notifications, the stored run history and the McpRepository status query. Each test
 * builds its own service stack with CreateAsync, saves a schema made of activities and port links,
 * subscribes to the end notification, takes a cancellation token from the user cache and then
 * starts the run. The notification task must exist before the run starts, because the run can
 * finish before the test awaits it. Branching, stopping on request, a failing parallel block and
 * picking the newest of several runs are covered.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;
using EVVIVIO.Master.BusinessLogic.Cache;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Master.Common;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Master.McpServer.Data;
using Master.Tests.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Workflows;

[Collection("Database")]
public class EngineTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Read from the fixture's provider each time it is used; the collection attribute makes these
    /// tests share that fixture and keeps them from running in parallel with others in the
    /// collection.
    /// </summary>
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// Builds a fresh stack per test: it initialises the database, then wires a WorkService, the
    /// workflow runner and the activity registry into a WorkflowListService acting as the test
    /// user, and hands back the notification service so tests can watch the run.
    /// </summary>
    private async Task<(WorkflowListService Service, MasterUserCacheService Cache, IWorkflowNotificationService Notifications)> CreateAsync()
    {
        using (var scope = fixture.Services.CreateScope())
        {
            // The scope lives only for the initialisation call, and the initializer is resolved
            // from it rather than from the root provider.
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        var user = WorkTests.TestUser.Create(true);
        // A separate provider per test holds the services added by AddElsaProcess from an empty
        // configuration, with the shared database factory and a WorkService built from real
        // collaborators registered beside them.
        var provider = new ServiceCollection().AddLogging().AddSingleton(Factory)
            .AddSingleton<IWorkService>(new WorkService(Factory, new WorkItemResourcesManager(Factory, new LocalAgentLocker(), new DateTimeProvider(), WorkTests.WorkEvents()),
                new CompetitiveLicenseManager(Factory, user), new DateTimeProvider(), WorkTests.WorkEvents(), NullLogger<WorkService>.Instance))
            .AddElsaProcess(new ConfigurationBuilder().Build()).BuildServiceProvider();
        // The registry is prepared with RegisterCustom before the list service receives the same
        // singleton instance below.
        provider.GetRequiredService<ActivityRegistry>().RegisterCustom();
        // The user cache sits on its own new in-memory cache, so tokens handed out in one test are
        // not seen by another.
        var cache = new MasterUserCacheService(new MemoryCacheService<MasterUserCache>(new MemoryCache(new MemoryCacheOptions())), Factory);
        var service = new WorkflowListService(Factory, user, provider.GetRequiredService<ActivityRegistry>(),
            provider.GetRequiredService<WorkflowRunner>(), cache);
        return (service, cache, provider.GetRequiredService<IWorkflowNotificationService>());
    }

    /// <summary>
    /// Every call gives the activity a new id; Name is the short type name and UniqueName the full
    /// type name.
    /// </summary>
    private static ActivityModel Activity<T>(params ActivityParameter[] parameters) =>
        new() { Id = Guid.NewGuid(), Name = typeof(T).Name, UniqueName = typeof(T).FullName, Parameters = [.. parameters] };

    /// <summary>
    /// The target port is always Completed; only the source port varies, choosing which outcome of
    /// the source activity leads on to the target.
    /// </summary>
    private static ActivityConnectionModel Link(ActivityModel from, ActivityModel to, PortOutcomes port) =>
        new() { Id = Guid.NewGuid(), SourceId = from.Id, TargetId = to.Id, SourcePort = port.ToValidString(), TargetPort = PortOutcomes.Completed.ToValidString() };

    /// <summary>
    /// ToTask subscribes at once, so calling this before the run catches the first notification for
    /// the schema whose status has left Executing; after 30 seconds without one the task faults
    /// with a timeout.
    /// </summary>
    private static Task<WorkflowStateChangedNotification> EndOf(IWorkflowNotificationService notifications, long schemaId) =>
        notifications.WorkflowStateChangedStream.Where(n => n.WorkflowSchemaId == schemaId && n.Status != WorkflowStatuses.Executing)
            .FirstAsync().Timeout(TimeSpan.FromSeconds(30)).ToTask();

    [Fact]
    public async Task ASavedSchemaRunsAlongTheBranchItsConditionChoosesAndRecordsItsHistory()
    {
        var (service, cache, notifications) = await CreateAsync();
        var start = Activity<StartActivity>();
        // The condition compares the Start activity's Mode result with "fast"; the workflow
        // parameter Mode is "fast", so the run should follow the Undefined link to yes and leave
        // no, linked from the Failure port, untouched.
        var condition = Activity<ConditionActivity>(new ActivityParameter.ConditionParameter("Condition", true,
            new ActivityResultParameter { ActivityId = start.Id, ResultName = "Mode" }, ComparisonOperators.Equal) { ComparisonValue = "fast" });
        // Zero-second waits let each branch finish at once.
        var yes = Activity<WaitActivity>(new ActivityParameter.PlainNumberParameter("Seconds") { Value = 0 });
        var no = Activity<WaitActivity>(new ActivityParameter.PlainNumberParameter("Seconds") { Value = 0 });
        // CreateAsync returns a nullable id, which is taken here as present.
        var id = (await service.CreateAsync(new WorkflowModelNew
        {
            Name = "engine-branch",
            ActivitySequence = new ActivitySequenceModel
            {
                Activities = [start, condition, yes, no],
                Connections = [Link(start, condition, PortOutcomes.Undefined), Link(condition, yes, PortOutcomes.Undefined), Link(condition, no, PortOutcomes.Failure)],
                Parameters = [new ActivityParameter.PlainTextParameter("Mode") { Value = "fast" }],
            },
        }))!.Value;

        var end = EndOf(notifications, id);
        // The run is started with a token the cache hands out for this schema.
        var token = await cache.TryToAddWorkflowCancellationTokenAsync(id);
        await service.RunWorkflowAsync(id, WorkflowStartTypes.Manual, [], token!.Token);

        Assert.Equal(WorkflowStatuses.Success, (await end).Status);
        var history = await Factory.QueryAsync<WorkflowHistory, WorkflowHistory>(q => q.Include(h => h.Logs).SingleAsync(h => h.WorkflowSchemaId == id));
        Assert.Equal((WorkflowStatuses.Success, WorkflowStartTypes.Manual), (history.Status, history.StartType));
        Assert.NotNull(history.EndTime);
        // Order is ignored; only the three activities on the chosen branch have log entries, and
        // the no branch has none.
        Assert.Equal(new[] { start.Id, condition.Id, yes.Id }.Order(), history.Logs.Select(l => l.ActivityId).Order());
        Assert.Equal(WorkflowStatuses.Success, (await service.GetByIdAsync(id)).LastStatus);
        // After the run has ended the cache hands out a token for the schema again, so the
        // finished run no longer holds one.
        Assert.NotNull(await cache.TryToAddWorkflowCancellationTokenAsync(id));
    }

    [Fact]
    public async Task ARunStopsOnRequest()
    {
        var (service, cache, notifications) = await CreateAsync();
        var start = Activity<StartActivity>();
        // A 600-second, ten-minute wait keeps the run in Executing long enough to stop it.
        var wait = Activity<WaitActivity>(new ActivityParameter.PlainNumberParameter("Seconds") { Value = 600 });
        var id = (await service.CreateAsync(new WorkflowModelNew
        {
            Name = "engine-stop",
            ActivitySequence = new ActivitySequenceModel { Activities = [start, wait], Connections = [Link(start, wait, PortOutcomes.Success)] },
        }))!.Value;
        // Completes once the wait activity is reported as current, proving the run has reached it
        // before the stop request; like EndOf, it is subscribed before the run starts.
        var waiting = notifications.ActivityNotificationsStream
            .Where(n => n.WorkflowSchemaId == id && n.ActivityStates.Any(s => s.ActivityId == wait.Id && s.IsCurrent))
            .FirstAsync().Timeout(TimeSpan.FromSeconds(30)).ToTask();
        var end = EndOf(notifications, id);

        var token = await cache.TryToAddWorkflowCancellationTokenAsync(id);
        await service.RunWorkflowAsync(id, WorkflowStartTypes.Manual, [], token!.Token);
        await waiting;
        Assert.Equal(WorkflowStatuses.Executing, (await service.GetByIdAsync(id)).LastStatus);
        // The run then ends in Stopped, both in the end notification and in the stored history.
        await service.StopWorkflowAsync(id, true);

        Assert.Equal(WorkflowStatuses.Stopped, (await end).Status);
        var history = await Factory.QueryAsync<WorkflowHistory, WorkflowHistory>(q => q.SingleAsync(h => h.WorkflowSchemaId == id));
        Assert.Equal(WorkflowStatuses.Stopped, history.Status);
    }

    [Fact]
    public async Task AParallelBlockRunsItsTasksAtOnceAndFailsWithThem()
    {
        var (service, cache, notifications) = await CreateAsync();
        // The work definition is saved with a project and a queue before the schema is built, so
        // the tasks can select it by its id.
        var definition = new WorkDefinition { Name = "parallel-work", Project = new RpaProject { Name = "parallel-project" }, WorkQueue = new WorkQueue { Name = "parallel-queue" } };
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(definition);
            await db.CommitAsync();
        });
        var start = Activity<StartActivity>();
        // Two run-work tasks both select that definition, with a source type that does not inherit
        // the work parameter.
        var tasks = Enumerable.Range(0, 2).Select(_ => Activity<RunWorkActivity>(new ActivityParameter.SelectorParameter<SelectorData.LongData>(
            "WorkId", true, ParameterSourceTypes.NotInheritWorkParameter) { Value = new SelectorData.LongData { Value = definition.Id } })).ToList();
        // The parallel block names each task through a child-task parameter; the tasks are listed
        // in the schema but have no links of their own, so they run only through the block.
        var parallel = Activity<ParallelExecutionActivity>([.. tasks.Select(t => new ActivityParameter.ChildRunWorkActivityParameter("ChildTask", false, false) { TargetActivityId = t.Id })]);
        var id = (await service.CreateAsync(new WorkflowModelNew
        {
            Name = "engine-parallel",
            ActivitySequence = new ActivitySequenceModel { Activities = [start, parallel, .. tasks], Connections = [Link(start, parallel, PortOutcomes.Undefined)] },
        }))!.Value;

        var end = EndOf(notifications, id);
        var token = await cache.TryToAddWorkflowCancellationTokenAsync(id);
        await service.RunWorkflowAsync(id, WorkflowStartTypes.Manual, [], token!.Token);

        // No licence is valid, so both tasks are refused, and the block fails with them.
        Assert.Equal(WorkflowStatuses.Failure, (await end).Status);
        var logs = (await Factory.QueryAsync<WorkflowHistory, WorkflowHistory>(q => q.Include(h => h.Logs).SingleAsync(h => h.WorkflowSchemaId == id))).Logs;
        // Each task must have a failed log entry whose comment says no work item was queued, and
        // the block's own entry must be failed too.
        Assert.All(tasks, t => Assert.Contains(logs, l => l.ActivityId == t.Id && l.Status == ActivityStatuses.Failed && l.Comment!.Contains("queued no work item")));
        Assert.Equal(ActivityStatuses.Failed, logs.Single(l => l.ActivityId == parallel.Id).Status);
    }

    [Fact]
    public async Task McpStatusReadsTheNewestRun()
    {
        var (service, cache, notifications) = await CreateAsync();
        var id = (await service.CreateAsync(new WorkflowModelNew
        {
            Name = "engine-newest", ActivitySequence = new ActivitySequenceModel { Activities = [Activity<StartActivity>()] },
        }))!.Value;
        // Runs the schema four times in a row, waiting for each end before the next start so the
        // runs never overlap.
        for (var run = 0; run < 4; run++)
        {
            var end = EndOf(notifications, id);
            var token = await cache.TryToAddWorkflowCancellationTokenAsync(id);
            await service.RunWorkflowAsync(id, WorkflowStartTypes.Manual, [], token!.Token);
            await end;
        }

        // The newest start time is taken from the stored histories and must match the start time
        // McpRepository reports for the latest status.
        var newest = await Factory.QueryAsync<WorkflowHistory, DateTime>(q => q.Where(h => h.WorkflowSchemaId == id).MaxAsync(h => h.StartTime));
        Assert.Equal(newest, (await new McpRepository(Factory).GetLatestWorkflowStatusAsync(id))!.StartTime);
    }
}
