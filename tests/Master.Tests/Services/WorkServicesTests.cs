/*
 * Tests UserWorksService cancel and stop rules, the processes widget count, and dependency lookups
 * for mail accounts and RPA parameters. Works builds a fresh UserWorksService over fakes. Its
 * agent hub fake records each StopRobotAsync client id in _stopped. ItemAsync inserts a work item
 * with its own queue, definition and project after running the initializer. The dependency test
 * stores a serialized activity sequence and checks that both list services find the workflow
 * through it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using Master.Common;
using Master.Tests.Api;
using Microsoft.Extensions.DependencyInjection;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Services;

[Collection("Database")]
public class WorkServicesTests(DatabaseFixture fixture)
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so this list starts empty in
    /// every test.
    /// </summary>
    private readonly List<string> _stopped = [];

    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// Each call makes a new service, but all of them write stop calls into the same _stopped list.
    /// </summary>
    private UserWorksService Works() => new(Factory, TestUser.Create(true), Fake<IWorkService>.With(new()),
        Fake<IAgentHubService>.With(new() { ["StopRobotAsync"] = a => { _stopped.Add((string)a[0]); return Task.CompletedTask; } }),
        new DateTimeProvider(), WorkEvents());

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

    /// <summary>
    /// Names are reused for the queue, definition and project, so each item gets its own set of
    /// rows.
    /// </summary>
    private Task<WorkItem> ItemAsync(string name, WorkStatus status, Agent? agent = null) => InsertAsync(new WorkItem
    {
        WorkQueue = new WorkQueue { Name = name }, WorkDefinition = new WorkDefinition { Name = name, Project = new RpaProject { Name = name } },
        WorkStatus = status, Agent = agent, CreationTime = DateTime.UtcNow,
    });

    [Fact]
    public async Task ACancelledQueuedWorkItemIsAbortedAndARunningOneCannotBeCancelled()
    {
        var queued = await ItemAsync("cancel-queued", WorkStatus.New);
        var running = await ItemAsync("cancel-running", WorkStatus.InWork);

        await Works().CancelWorkItemAsync(queued.Id);

        Assert.Equal(WorkStatus.Aborted, (await Factory.GetByIdAsync<WorkItem>(queued.Id))!.WorkStatus);
        // A running item cannot be cancelled: the call throws TaskQueueItemNotFoundException, and
        // the item stays InWork.
        await Assert.ThrowsAsync<TaskQueueItemNotFoundException>(() => Works().CancelWorkItemAsync(running.Id));
        Assert.Equal(WorkStatus.InWork, (await Factory.GetByIdAsync<WorkItem>(running.Id))!.WorkStatus);
    }

    [Fact]
    public async Task ADeployedWorkItemIsInWorkOnceItsRobotAsksForItsLicenceAndAStopGoesToItsAgent()
    {
        var agent = new Agent { Name = "deployed-agent", Key = Guid.NewGuid(), State = AgentState.Connected, Detailed = new DetailedAgent() };
        var item = await ItemAsync("deployed", WorkStatus.InDeploy, agent);
        var queued = await ItemAsync("stop-queued", WorkStatus.New);
        var works = Works();
        // Stopping an item that is still New throws TaskHistoryNotFoundException.
        await Assert.ThrowsAsync<TaskHistoryNotFoundException>(() => works.StopWorkItemAsync(queued.Id));

        // The agent requests its locked license; the assertion below shows the InDeploy item is in
        // progress afterwards.
        await new WorkItemResourcesManager(Factory, new LocalAgentLocker(), new DateTimeProvider(), WorkEvents()).GetLockedLicenseAsync(agent);
        await works.StopWorkItemAsync(item.Id);

        Assert.True((await Factory.GetByIdAsync<WorkItem>(item.Id))!.InProgress);
        // The stop goes out once, with the agent's ClientId.
        Assert.Equal([agent.ClientId], _stopped);
    }

    [Fact]
    public async Task TheProcessesWidgetCountsTheVisibleWorkflowsByTheStateOfTheirLastRun()
    {
        var mine = await InsertAsync(new AccessGroup { Name = "widget-mine" });
        // The access group is a new row in each run, so only this test's workflows can be visible
        // to the user built below.
        await InsertAsync(new WorkflowSchema { Name = "widget-running", ActivitySequence = "", AccessGroupId = mine.Id, LastStatus = WorkflowStatuses.Executing });
        await InsertAsync(new WorkflowSchema { Name = "widget-hidden", ActivitySequence = "", AccessGroup = new AccessGroup { Name = "widget-other" }, LastStatus = WorkflowStatuses.Executing });
        await InsertAsync(new WorkflowSchema { Name = "widget-deleted", ActivitySequence = "", AccessGroupId = mine.Id, IsDeleted = true, LastStatus = WorkflowStatuses.Executing });

        // A non-admin user in the one group sees the running workflow. The one in another group
        // and the deleted one are not counted, which leaves a count of 1.
        var data = await new ProcessesWidgetService(Factory, TestUser.Create(false, mine.Id)).GetProcessesCurrentStateDataAsync(CancellationToken.None);

        Assert.Equal(1, data.Single(d => d.Label == nameof(WorkflowStatuses.Executing)).Value);
    }

    [Fact]
    public async Task TheWorkflowsThatUseAMailAccountOrAnRpaParameterAreItsDependents()
    {
        // These ids appear only inside the serialized sequence; no mail account or parameter rows
        // with them are inserted.
        const long accountId = 910001, parameterId = 910002;
        var sequence = new ActivitySequenceModel
        {
            Activities = [new ActivityModel { Id = Guid.NewGuid(), Name = "mail", UniqueName = "mail", Parameters =
                [new ActivityParameter.SelectorParameter<SelectorData.LongData>("MailAccount", true, ParameterSourceTypes.SmtpMailAccounts) { Value = new() { Value = accountId } }] }],
            Parameters = [new ActivityParameter.MultisourceParameter("p", false, ParameterSourceTypes.RpaParameter) { Value = parameterId.ToString() }],
        };
        var schema = await InsertAsync(new WorkflowSchema { Name = "dependent", ActivitySequence = ActivitySequenceSerializer.Serialize(sequence) });
        var credentials = Fake<ICredentialManager>.With(new());

        var mailDependents = await new MailAccountListService(Factory, TestUser.Create(true), credentials).ListDependentProcessesAsync(accountId);
        var parameterDependents = await new ParameterListService(Factory, TestUser.Create(true), credentials).ListDependentProcessesAsync(parameterId);

        // The returned dictionaries are keyed by workflow schema id.
        Assert.Equal([schema.Id], mailDependents.Keys);
        Assert.Equal([schema.Id], parameterDependents.Keys);
        // Looking up the parameter's id among mail accounts finds nothing, so a match needs the
        // right parameter source type as well as the id.
        Assert.Empty(await new MailAccountListService(Factory, TestUser.Create(true), credentials).ListDependentProcessesAsync(parameterId));
    }
}
