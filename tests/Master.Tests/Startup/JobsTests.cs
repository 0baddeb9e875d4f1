/*
 * Runs the background jobs that dispatch queued work and watch running work, agents and data queue
 * items against the shared test database, then reads back what they left. QueuedWorkAsync and
 * RunningWorkAsync build the rows a job reads, and Context supplies the execution context it
 * receives. Hub and Disconnection collect what the jobs send or finish into _sent and _finished.
 * Each job is built by hand with its collaborators and executed once, or twice for the
 * reconnection check. Assertions then go through Factory. Each test passes its own name, so
 * queries by name or uid only match that test's rows.
 */
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.RPA.Contracts.SignalR.Model;
using EVVIVIO.RPA.Contracts.SignalR.Model;
using EVVIVIO.Utilities.QLicenseCore;
using Master.Common;
using Master.Models.AgentHubModels;
using Master.QuartzJobs.AgentJobs;
using Master.Tests.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Startup;

[Collection("Database")]
public class JobsTests(DatabaseFixture fixture)
{
    /// <summary>
    /// One clock is shared by every job. The timeout test sets its start times relative to
    /// DateTime.UtcNow, so its 11 and 9 minute offsets only fall on the right side of the limit
    /// when this clock reads near the present.
    /// </summary>
    private static readonly IDateTimeProvider Clock = new DateTimeProvider();

    /// <summary>
    /// The licence manager as the program has it: the licence library decides.
    /// </summary>
    private static readonly ICompetitiveLicenseManager Licenses = Fake<ICompetitiveLicenseManager>.With(new()
    {
        ["ValidateRobotLicense"] = a => LicenseHandler.ParseLicenseFromBASE64String(typeof(CompetetiveRobotLicense), (string)a[0], [], "uid"),
    });

    /// <summary>
    /// Records each run or stop the jobs send through Hub as "run &lt;client&gt;" or "stop
    /// &lt;client&gt;". xUnit makes a new class instance per test, so the list starts empty each
    /// time and Assert.Empty can prove that no command went out.
    /// </summary>
    private readonly List<string> _sent = [];
    /// <summary>
    /// Collects the finish reports that the disconnection handling writes through IWorkService, so
    /// a test can look for its work item's id among them.
    /// </summary>
    private readonly List<WorkItemFinishModel> _finished = [];

    /// <summary>
    /// Every helper and job shares the one database owned by the Database collection fixture,
    /// resolved from its root provider on each use.
    /// </summary>
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// Answers only the three hub members the jobs call, with the client id as the first argument
    /// of run and stop. state is read only inside GetStateAsync, so a job that asks an agent for
    /// its state needs a non-null state here, or the Value access throws.
    /// </summary>
    private IAgentHubService Hub(LifeState? state = null) => Fake<IAgentHubService>.With(new()
    {
        ["RunRobotWithoutProjectBinaryAsync"] = a => Record("run " + a[0]),
        ["StopRobotAsync"] = a => Record("stop " + a[0]),
        ["GetStateAsync"] = _ => Task.FromResult(new StateModel(state!.Value)),
    });

    /// <summary>
    /// Completes at once, so the job carries on as if the agent had received the command.
    /// </summary>
    private Task Record(string call)
    {
        _sent.Add(call);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Wires the real connection and notification services to the test database while recording
    /// finish reports into _finished. Status updates pushed to the data event hub are accepted and
    /// dropped.
    /// </summary>
    private AgentDisconnection Disconnection() => new(
        Fake<IWorkService>.With(new() { ["WriteRobotFinishedAsync"] = a => { _finished.Add((WorkItemFinishModel)a[0]); return Task.CompletedTask; } }),
        new AgentConnectionsService(Factory, Hub()),
        new AgentNotificationsService(Fake<IDataEventHubService>.With(new() { ["AgentStatusUpdateAsync"] = _ => Task.CompletedTask }), Factory));

    /// <summary>
    /// Gives the job no cancellation, a fixed fire instance id, the current fire time and a job
    /// detail with identity "test". The model goes under the "model" key of the merged data map
    /// only when one is given, which is how the reconnection test passes its
    /// AgentHubConnectionCheckModel.
    /// </summary>
    private static IJobExecutionContext Context(object? model = null)
    {
        var data = new JobDataMap();
        if (model != null)
        {
            data["model"] = model;
        }

        return Fake<IJobExecutionContext>.With(new()
        {
            ["get_CancellationToken"] = _ => CancellationToken.None,
            ["get_FireInstanceId"] = _ => "test",
            ["get_FireTimeUtc"] = _ => DateTimeOffset.UtcNow,
            ["get_JobDetail"] = _ => JobBuilder.Create<CleanUpMemoryJob>().WithIdentity("test").Build(),
            ["get_MergedJobDataMap"] = _ => data,
        });
    }

    /// <summary>
    /// Inserts the entity with everything it references in one commit and hands back the same
    /// instance. Callers read generated keys from it afterwards, as the tests do with Id and
    /// queue.Id.
    /// </summary>
    private async Task<T> InsertAsync<T>(T entity) where T : class
    {
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(entity);
            await db.CommitAsync();
        });
        return entity;
    }

    private Task<T?> ReadAsync<T>(long id) where T : class => Factory.GetByIdAsync<T>(id);

    /// <summary>
    /// Base64 of a one-element UTF-8 XML text carrying the uid. The dispatch test expects the
    /// licence library, reached through Licenses, not to accept it.
    /// </summary>
    private static string LicenseText(string uid) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes($"<License UID=\"{uid}\" LicenseType=\"NotFound\" StopDate=\"2999-01-01\" />"));

    /// <summary>
    /// A connected free agent of the definition's group, a queued work item and a free licence of
    /// its work queue: all a dispatch needs but a licence the licence library finds valid.
    /// </summary>
    private async Task<(WorkItem Item, Agent Agent)> QueuedWorkAsync(string name)
    {
        // The database is initialised first, in a scope of its own that is disposed before any of
        // the helper's inserts.
        await using (var scope = fixture.Services.CreateAsyncScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        // The project is created through the project list service from a two-byte stream. Its id
        // must exist before the definition below refers to it.
        var projectId = (await new ProjectListService(Factory, TestUser.Create(true))
            .CreateAsync(new ProjectModelNew { ProjectName = name, Version = "1.0.0", FileStream = new MemoryStream([1, 2]) }))!.Value;
        var group = new AgentGroup { Name = name };
        // The agent is inserted first, together with its new group, so group.Id carries its
        // generated key by the time the definition copies it into AgentGroupIds.
        var agent = await InsertAsync(new Agent { Name = name, Key = Guid.NewGuid(), State = AgentState.Connected, Detailed = new DetailedAgent(), AgentGroups = [group] });
        // The licence, queue and definition are never inserted on their own; inserting the item
        // carries the whole graph through its navigations. The licence uid equals the name, so
        // RunningWorkAsync can find the licence again.
        var license = new RobotLicense { LicenseUid = name, License = LicenseText(name), ExpirationDateEnd = DateTime.UtcNow.AddYears(1) };
        var queue = new WorkQueue { Name = name, WorkQueueRobotLicenses = [new WorkQueueRobotLicense { RobotLicense = license }] };
        var definition = new WorkDefinition { Name = name, ProjectId = projectId, WorkQueue = queue, AgentGroupIds = [group.Id] };
        var item = await InsertAsync(new WorkItem { WorkDefinition = definition, WorkQueue = queue, WorkStatus = WorkStatus.New, CreationTime = DateTime.UtcNow });
        return (item, agent);
    }

    [Fact]
    public async Task DispatchRunsNoWorkItemWithoutAValidLicence()
    {
        var (item, agent) = await QueuedWorkAsync("job-dispatch");

        // The dispatch job gets the library-backed Licenses, a hub that records commands and an
        // in-process agent locker.
        await new RunWorkItemsFromQueuesJob(Factory, Licenses, Hub(), new LocalAgentLocker(), new ProjectService(Factory),
            WorkEvents(), NullLogger<RunWorkItemsFromQueuesJob>.Instance, Clock).Execute(Context());

        // The whole dispatch stopped at the licence check: nothing was sent, the item is still
        // New, the agent took no work item and no licence utilization was opened in its name.
        Assert.Empty(_sent);
        Assert.Equal(WorkStatus.New, (await ReadAsync<WorkItem>(item.Id))!.WorkStatus);
        Assert.Null((await ReadAsync<Agent>(agent.Id))!.CurrentWorkItemId);
        Assert.False(await Factory.HasAnyAsync<LicenseUtilization>(u => u.LicenseRequester == agent.Name));
    }

    /// <summary>
    /// A work item left deploying or running on an agent that runs something else (as a previous
    /// server run may leave it) fails, and its licence is given back.
    /// </summary>
    private async Task<(WorkItem Item, Agent Agent, RobotLicense License)> RunningWorkAsync(string name, bool onAgent)
    {
        var (item, agent) = await QueuedWorkAsync(name);
        // Looked up by uid because the licence was inserted only through the item's graph, so its
        // Id is not otherwise at hand.
        var license = await Factory.QuerySingleAsync<RobotLicense>(q => q.FirstOrDefaultAsync(l => l.LicenseUid == name));
        // In one commit the item becomes InWork on the agent and a utilization with no end time is
        // opened. The agent points back at the item only when onAgent is true, and that is what
        // separates an item the agent still runs from a lost one.
        await Factory.RunInTransactionAsync(async db =>
        {
            var running = (await db.FindAsync<WorkItem>(i => i.Id == item.Id))!;
            running.WorkStatus = WorkStatus.InWork;
            running.AgentId = agent.Id;
            (await db.FindAsync<Agent>(a => a.Id == agent.Id))!.CurrentWorkItemId = onAgent ? item.Id : null;
            db.Insert(new LicenseUtilization { RobotLicenseId = license!.Id, WorkDefinitionId = item.WorkDefinitionId, LicenseRequester = agent.Name, UtilizeStartTime = DateTime.UtcNow });
            await db.CommitAsync();
        });
        return (item, agent, license!);
    }

    [Fact]
    public async Task AWorkItemItsAgentNoLongerRunsFailsAndGivesBackItsLicence()
    {
        // With onAgent false, the item is InWork on an agent whose CurrentWorkItemId is empty.
        var (item, _, license) = await RunningWorkAsync("job-validity", onAgent: false);

        await new CheckWorkItemsValidityJob(Factory, NullLogger<CheckWorkItemsValidityJob>.Instance, Clock).Execute(Context());

        var ended = (await ReadAsync<WorkItem>(item.Id))!;
        Assert.Equal(WorkStatus.Failed, ended.WorkStatus);
        Assert.Equal(CheckWorkItemsValidityJob.AgentLostResult, ended.ExecutionResult);
        // A utilization counts as given back once it has an end time, so no open row may remain
        // for this licence.
        Assert.False(await Factory.HasAnyAsync<LicenseUtilization>(u => u.RobotLicenseId == license.Id && u.UtilizeEndTime == null));
    }

    [Fact]
    public async Task AWorkItemOnAnInvalidLicenceIsStoppedOnItsAgent()
    {
        var (item, agent, _) = await RunningWorkAsync("job-invalid-licence", onAgent: true);
        var audits = new List<object[]>();
        // Audit calls are kept as raw argument arrays; the assertion looks for the item id, as
        // text, in the fourth argument.
        var audit = Fake<IAuditService>.With(new() { ["AddAuditRecord"] = a => { audits.Add(a); return Task.CompletedTask; } });

        await new StopWorkItemsWithInvalidLicensesJob(Factory, Licenses, Hub(), audit,
            NullLogger<StopWorkItemsWithInvalidLicensesJob>.Instance, Clock).Execute(Context());

        // The stop is addressed to the agent's client id, as Hub recorded it.
        Assert.Contains("stop " + agent.ClientId, _sent);
        Assert.Contains(audits, a => (string)a[3] == item.Id.ToString());
    }

    [Fact]
    public async Task AProcessingDataQueueItemPastTheQueuesMaximumTimeTimesOut()
    {
        // MaxExecutionTime works in minutes here. The item started 11 minutes ago is over the
        // limit of 10 and times out, while the one started 9 minutes ago stays Processing.
        var queue = new DataQueue { Name = "job-timeout", MaxExecutionTime = 10 };
        // The first insert brings the queue in by navigation. The second refers to queue.Id, which
        // exists only after that commit.
        var late = await InsertAsync(new DataQueueItem { Queue = queue, Status = QueueItemStatus.Processing, ProcessStartTime = DateTime.UtcNow.AddMinutes(-11) });
        var inTime = await InsertAsync(new DataQueueItem { DataQueueId = queue.Id, Status = QueueItemStatus.Processing, ProcessStartTime = DateTime.UtcNow.AddMinutes(-9) });

        await new CheckQueueItemsTimeOutJob(Factory, NullLogger<CheckQueueItemsTimeOutJob>.Instance, Clock).Execute(Context());

        Assert.Equal(QueueItemStatus.TimedOut, (await ReadAsync<DataQueueItem>(late.Id))!.Status);
        Assert.Equal(QueueItemStatus.Processing, (await ReadAsync<DataQueueItem>(inTime.Id))!.Status);
    }

    [Fact]
    public async Task AConnectedAgentWithoutAHubConnectionIsHandledAsDisconnected()
    {
        var (item, agent, _) = await RunningWorkAsync("job-connected", onAgent: true);
        // The connection registry is empty, so the agent is Connected in the database but has no
        // hub connection.
        var connections = new global::Master.Services.AgentHubConnectionService<long>();

        await new CheckConnectedAgentsJob(Factory, connections, Disconnection(),
            NullLogger<CheckConnectedAgentsJob>.Instance, Clock).Execute(Context());

        // The disconnection handling marks the agent Disconnected, clears its work item and
        // reports that item finished through IWorkService.
        var reset = (await ReadAsync<Agent>(agent.Id))!;
        Assert.Equal(AgentState.Disconnected, reset.State);
        Assert.Null(reset.CurrentWorkItemId);
        Assert.Contains(item.Id, _finished.Select(f => f.WorkItemId));
    }

    [Fact]
    public async Task AnAgentKeepsItsWorkItemOnlyIfItReconnectedInTime()
    {
        var (item, agent, _) = await RunningWorkAsync("job-reconnected", onAgent: true);
        var connections = new global::Master.Services.AgentHubConnectionService<long>();
        // Before the first run the agent has a live connection and is marked Reconnecting.
        connections.AddOrUpdate(agent.Id, "connection");
        await Factory.RunInTransactionAsync(async db =>
        {
            (await db.FindAsync<Agent>(a => a.Id == agent.Id))!.Action = AgentAction.Reconnecting;
            await db.CommitAsync();
        });
        // One job instance runs twice, and only the connection registry changes between the runs.
        var job = new CheckAgentReconnectionJob(Factory, connections, Disconnection(), NullLogger<CheckAgentReconnectionJob>.Instance, Clock);

        await job.Execute(Context(new AgentHubConnectionCheckModel { AgentId = agent.Id }));
        Assert.Equal(item.Id, (await ReadAsync<Agent>(agent.Id))!.CurrentWorkItemId);

        // Once the connection is removed, the same check treats the agent as gone: its work item
        // is cleared and reported finished.
        connections.Remove(agent.Id);
        await job.Execute(Context(new AgentHubConnectionCheckModel { AgentId = agent.Id }));
        Assert.Null((await ReadAsync<Agent>(agent.Id))!.CurrentWorkItemId);
        Assert.Contains(item.Id, _finished.Select(f => f.WorkItemId));
    }

    [Fact]
    public async Task AnAgentThatDoesNotAnswerItsStateIsHandledAsFailed()
    {
        var (_, agent, _) = await RunningWorkAsync("job-working", onAgent: true);

        // The connection service lists agents through a hub without a state, while the job's own
        // hub answers every state request with Offline. That answer is what makes the job mark the
        // agent Failed.
        await new CheckWorkingAgentsJob(new AgentConnectionsService(Factory, Hub()), Hub(LifeState.Offline), Disconnection(),
            NullLogger<CheckWorkingAgentsJob>.Instance, Clock).Execute(Context());

        Assert.Equal(AgentState.Failed, (await ReadAsync<Agent>(agent.Id))!.State);
    }
}
