/*
 * Meets the program the way the host service and the agents do. They exchange a machine key for a
 * token and talk to the SignalR hubs over the test server, while a BrowserSession signed in as
 * administrator uses the screens. Hosts, agents, work items and queues are written directly
 * through IMasterDatabaseFactory, with fresh GUID keys and names, so facts do not clash on a
 * database that outlives runs. Hub callbacks arrive on other threads, so each test collects them
 * under a lock and polls with WaitAsync. Dispose closes every connection ConnectAsync opened
 * before it stops the server.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static Master.Tests.Services.WorkTests;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace Master.Tests.Startup;

/// <summary>
/// Hosts and agents as the outside programs meet the program: they sign in with their machine keys and
/// call the hubs (SignalR over the test server), while a signed-in administrator uses the screens.
/// </summary>
[Collection("Database")]
public sealed class RobotHubsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance for each fact, so every fact starts its own host on the
    /// same database, without dropping it.
    /// </summary>
    private readonly TestServer _server = ProgramFixture.Start("robot_hubs");
    private readonly BrowserSession _browser;
    private readonly List<HubConnection> _hubs = [];

    /// <summary>
    /// Set in the constructor because a field initializer cannot read the instance field _server.
    /// </summary>
    public RobotHubsTests() => _browser = new BrowserSession(_server);

    public void Dispose()
    {
        // The hub connections are closed while the server still runs. Wait blocks because Dispose
        // is synchronous.
        foreach (var hub in _hubs)
        {
            hub.DisposeAsync().AsTask().Wait();
        }

        _server.Dispose();
    }

    /// <summary>
    /// Resolved from the root provider each time it is used.
    /// </summary>
    private IMasterDatabaseFactory Factory => _server.Services.GetRequiredService<IMasterDatabaseFactory>();

    [Fact]
    public async Task StartAndStopAgentOnTheScreenReachTheConnectedHost()
    {
        var (host, agent) = await HostedAgentAsync();
        var commands = new List<string>();
        // The host hub uses /Hosts/Token and the form field "machinekey"; the agent hub uses
        // different ones.
        var hub = await ConnectAsync("/hostHub", "/Hosts/Token", "machinekey", host.Key);
        // The handlers are registered before the screen actions below, so no command is missed.
        // The lock guards the list against callbacks on other threads.
        hub.On<Guid>("StartAgent", key => { lock (commands) commands.Add($"start {key}"); });
        hub.On<Guid>("StopAgent", key => { lock (commands) commands.Add($"stop {key}"); });
        await _browser.AdminAsync();

        // The local PostAsync sends no antiforgery token, only the session's cookies.
        Assert.Equal(HttpStatusCode.OK, (await PostAsync("/Hosts/StartAgent", new() { ["agentId"] = $"{agent.Id}" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await PostAsync("/Hosts/StopAgent", new() { ["agentId"] = $"{agent.Id}" })).StatusCode);

        // WaitAsync gives up after 100 × 50 ms = 5 s without throwing; the Equal below then
        // reports what did arrive.
        await WaitAsync(() => commands.Count == 2);
        // Commands name the agent by its Key GUID, not its database Id, in the order start then
        // stop.
        Assert.Equal([$"start {agent.Key}", $"stop {agent.Key}"], commands);
    }

    [Fact]
    public async Task AHostGetsTheSettingsOfTheAgentItStarts()
    {
        var (host, agent) = await HostedAgentAsync();
        var hub = await ConnectAsync("/hostHub", "/Hosts/Token", "machinekey", host.Key);

        // The key goes over as a string. The password returned is the plain text that
        // HostedAgentAsync passed to EncryptData.
        var info = await hub.InvokeAsync<JsonElement>("GetAgentInfo", agent.Key.ToString());

        Assert.Equal(("robot", "secret"), (info.GetProperty("login").GetString(), info.GetProperty("password").GetString()));
        Assert.Equal(800, info.GetProperty("screenWidth").GetInt32());
    }

    [Fact]
    public async Task AHostSignsInWithTheKeyTypedOnItsForm()
    {
        await _browser.AdminAsync();
        var key = Guid.NewGuid();

        // "host-" plus 32 hex digits is cut to 20 characters: "host-" and 15 digits. A redirect
        // means the form was saved.
        var saved = await _browser.PostAsync("/Hosts/Create", "/Hosts/Create", new() { ["Id"] = "0", ["Name"] = $"host-{key:N}"[..20], ["HostKey"] = $"{key}", ["AgentsLimit"] = "1" });

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        // The key typed on the form buys a token from a client with no cookies.
        var token = await _server.CreateClient().PostAsync("/Hosts/Token", new FormUrlEncodedContent(new Dictionary<string, string> { ["machinekey"] = $"{key}" }));
        Assert.Equal(HttpStatusCode.OK, token.StatusCode);
    }

    [Fact]
    public async Task TheDiagnosticDataAndScreenshotPagesShowTheirPartialsForTheAgent()
    {
        var (_, agent) = await HostedAgentAsync();
        await _browser.AdminAsync();

        // Both pages are addressed by the agent's database Id.
        var diagnostics = await _browser.SendAsync(HttpMethod.Get, $"/Agents/DiagnosticData/{agent.Id}");
        var screenshot = await _browser.SendAsync(HttpMethod.Get, $"/Agents/Screenshot/{agent.Id}");

        Assert.Equal(HttpStatusCode.OK, diagnostics.StatusCode);
        Assert.Contains("id=\"LastMessagesFromApplicationEventLog\"", await diagnostics.Content.ReadAsStringAsync());
        Assert.Contains($"AgentDiagnostics.screenshot({agent.Id}", await screenshot.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TheAgentsListRowsOfferTheLiveAgentActions()
    {
        await _browser.AdminAsync();

        var page = await _browser.ReadAsync("/Agents");
        // Finds the script's src, query string included, on the agents page and fetches it without
        // cookies.
        var script = await _server.CreateClient().GetStringAsync(Regex.Match(page, "src=\"(/js/agents/agentActions.js[^\"]*)\"").Groups[1].Value);

        Assert.Contains("new AgentActionListDefinitions('agents'", page);
        Assert.Contains("/Agents/DiagnosticData/", script);
        Assert.Contains("/Hosts/StartAgent", script);
    }

    [Fact]
    public async Task TheHostsListFollowsTheHostStatusUpdates()
    {
        await _browser.AdminAsync();

        var page = await _browser.ReadAsync("/Hosts");

        Assert.Contains("/js/workflows/hubConnection.js", page);
        // The hosts list loads the hub connection script and subscribes to host status updates.
        Assert.Contains("AgentActionListDefinitions.followStatusUpdates('hosts')", page);
    }

    [Fact]
    public async Task TheHostFacadeDetailsLinkNoMissingEdit()
    {
        var (host, _) = await HostedAgentAsync();
        await _browser.AdminAsync();

        // The facade details are addressed by the host's Id.
        var page = await _browser.SendAsync(HttpMethod.Get, $"/HostFacades/Details/{host.Id}");

        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.DoesNotContain("/HostFacades/Edit", await page.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Behind the licence check (no licence is valid here), the work item stands as the dispatch leaves
    /// it: deployed on its agent with a licence utilization; the agent then runs it through the hub.
    /// </summary>
    [Fact]
    public async Task ADispatchedWorkItemRunsOnItsAgentUntilItsFinishReport()
    {
        var (_, agent) = await HostedAgentAsync();
        // The agent signs in at /token with the field "machineKey".
        var hub = await ConnectAsync("/agentHub", "/token", "machineKey", agent.Key);
        var item = await DeployedWorkItemAsync(agent);
        var runs = new List<string>();
        // Of the four arguments, only the file id is recorded.
        hub.On<string, string, string, string>("RunRobotWithoutProjectBinary", (fileId, _, _, _) => { lock (runs) runs.Add(fileId); });
        using (var scope = _server.Services.CreateScope())
        {
            // The dispatch's send, as it addresses the agent.
            await scope.ServiceProvider.GetRequiredService<EVVIVIO.Master.Common.Services.Abstractions.IAgentHubService>()
                .RunRobotWithoutProjectBinaryAsync(agent.ClientId, "file", "hash", "main", "{}");
        }

        await WaitAsync(() => runs.Count == 1);
        Assert.Equal(["file"], runs);
        // The agent receives a non-empty licence from the hub.
        Assert.NotEmpty(await hub.InvokeAsync<string>("GetLicense"));
        // The item was inserted as InDeploy; by this point it stands as InWork.
        Assert.Equal(WorkStatus.InWork, (await Factory.GetByIdAsync<WorkItem>(item.Id))!.WorkStatus);
        // An anonymous object shaped like the log batch the hub method receives.
        await hub.InvokeAsync("SendLogMessages", new { LogMessages = new[] { new { Date = DateTime.UtcNow, Level = "Information", Message = "robot ran" } } });
        await hub.InvokeAsync("OnRobotFinished", "Success");

        // Read again after the finish report to see what the hub wrote.
        var finished = (await Factory.GetByIdAsync<WorkItem>(item.Id))!;
        Assert.Equal((WorkStatus.Ok, "Success"), (finished.WorkStatus, finished.ExecutionResult));
        Assert.True(await Factory.HasAnyAsync<WorkItemLog>(l => l.WorkItemId == item.Id && l.Message == "robot ran"));
        // Finishing frees the agent, and its licence utilization is closed with an end time.
        Assert.Null((await Factory.GetByIdAsync<Agent>(agent.Id))!.CurrentWorkItemId);
        Assert.False(await Factory.HasAnyAsync<LicenseUtilization>(u => u.LicenseRequester == agent.Name && u.UtilizeEndTime == null));
    }

    [Fact]
    public async Task AnAgentReadsAtMostTheItemsItAsksForFromAQueue()
    {
        var (_, agent) = await HostedAgentAsync();
        var queue = $"hub-queue-{Guid.NewGuid():N}";
        await Factory.RunInTransactionAsync(async db =>
        {
            // The queue must exist before the agent pushes into it.
            db.Insert(new DataQueue { Name = queue, CreatedOn = DateTime.UtcNow });
            await db.CommitAsync();
        });
        var hub = await ConnectAsync("/agentHub", "/token", "machineKey", agent.Key);
        for (var i = 0; i < 3; i++)
        {
            await hub.InvokeAsync<JsonElement>("PushElementToQueue", queue, "{}");
        }

        // Asks for 2 items with empty filters out of the 3 pushed; exactly 2 must come back.
        var items = await hub.InvokeAsync<List<JsonElement>>("GetQueueItemsByFilters", queue, 2, "", null, null);

        Assert.Equal(2, items.Count);
    }

    private async Task<(Host Host, Agent Agent)> HostedAgentAsync()
    {
        // "hub-" plus 16 hex digits, cut to 20 characters.
        var name = $"hub-{Guid.NewGuid():N}"[..20];
        using var scope = _server.Services.CreateScope();
        // Encrypted by the program's own credential manager, so the program can decrypt it for
        // GetAgentInfo.
        var password = scope.ServiceProvider.GetRequiredService<EVVIVIO.Master.BusinessLogic.Abstractions.Services.ICredentialManager>().EncryptData("secret");
        var host = new Host { Name = name, Key = Guid.NewGuid(), MaxAgentsCount = 2, CreatedOn = DateTime.UtcNow };
        var agent = new Agent
        {
            Name = name, Key = Guid.NewGuid(), Host = host, AgentGroups = [new AgentGroup { Name = name }],
            Detailed = new DetailedAgent { WithCredential = true, Login = "robot", Password = password, ScreenWidth = 800, ScreenHeight = 600 },
        };
        await Factory.RunInTransactionAsync(async db =>
        {
            // Only the agent is inserted; the host, group and details are reached through it.
            // Callers read their Ids afterwards.
            db.Insert(agent);
            await db.CommitAsync();
        });
        return (host, agent);
    }

    private async Task<WorkItem> DeployedWorkItemAsync(Agent agent)
    {
        // The project is created through the real service on behalf of a test user, with a
        // two-byte file.
        var projectId = (await new ProjectListService(Factory, TestUser.Create(true))
            .CreateAsync(new ProjectModelNew { ProjectName = agent.Name, Version = "1.0.0", FileStream = new MemoryStream([1, 2]) }))!.Value;
        var license = new RobotLicense { LicenseUid = agent.Name, License = "licence", ExpirationDateEnd = DateTime.UtcNow.AddYears(1) };
        var queue = new WorkQueue { Name = agent.Name, WorkQueueRobotLicenses = [new WorkQueueRobotLicense { RobotLicense = license }] };
        // The definition is allowed to run on the agent's group, whose Id was set when the agent
        // was inserted.
        var definition = new WorkDefinition { Name = agent.Name, ProjectId = projectId, WorkQueue = queue, AgentGroupIds = [agent.AgentGroups.First().Id] };
        var item = new WorkItem { WorkDefinition = definition, WorkQueue = queue, WorkStatus = WorkStatus.InDeploy, AgentId = agent.Id, CreationTime = DateTime.UtcNow, ExecutionStartTime = DateTime.UtcNow };
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(item);
            await db.CommitAsync();
        });
        // A second transaction, because it needs the Ids that the first commit gave the item, the
        // licence and the definition.
        await Factory.RunInTransactionAsync(async db =>
        {
            (await db.FindAsync<Agent>(a => a.Id == agent.Id))!.CurrentWorkItemId = item.Id;
            db.Insert(new LicenseUtilization { RobotLicenseId = license.Id, WorkDefinitionId = definition.Id, LicenseRequester = agent.Name, UtilizeStartTime = DateTime.UtcNow });
            await db.CommitAsync();
        });
        return item;
    }

    /// <summary>
    /// Signs in with the machine key as the host service or the agent does and connects to the hub.
    /// </summary>
    private async Task<HubConnection> ConnectAsync(string hubPath, string tokenPath, string keyField, Guid key)
    {
        var response = await _server.CreateClient().PostAsync(tokenPath, new FormUrlEncodedContent(new Dictionary<string, string> { [keyField] = $"{key}" }));
        using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        // The two token endpoints spell the property differently, so either casing is accepted.
        var token = (body.RootElement.TryGetProperty("Token", out var t) ? t : body.RootElement.GetProperty("token")).GetString();
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(_server.BaseAddress, hubPath), o =>
            {
                // Every request is routed through the test server's in-memory handler.
                o.HttpMessageHandlerFactory = _ => _server.CreateHandler();
                // Long polling uses plain HTTP requests, which that handler carries.
                o.Transports = HttpTransportType.LongPolling;
                o.AccessTokenProvider = () => Task.FromResult(token);
            })
            .Build();
        // The connection is recorded before StartAsync, so Dispose closes it even if the start
        // fails.
        _hubs.Add(hub);
        await hub.StartAsync();
        return hub;
    }

    private static async Task WaitAsync(Func<bool> done)
    {
        // Polls every 50 ms, at most 100 times, and returns either way.
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
        }
    }

    private Task<HttpResponseMessage> PostAsync(string url, Dictionary<string, string> fields) =>
        _browser.SendAsync(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
}
