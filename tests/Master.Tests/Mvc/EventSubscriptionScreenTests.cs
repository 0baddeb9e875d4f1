/*
 * Drives the event subscription Create wizard through an in-process test server that has the
 * EventSubscriptions feature switched on, after signing in as the administrator. Each test reads
 * the Create page only to take its WizardId, then posts the wizard's last step straight to
 * WizardFinish with every field of the subscription. Request keeps a hand-made cookie jar between
 * calls, so the session from the sign-in goes with every later request; Send is Request plus
 * reading the body as text. The first test reads the stored row back from PostgreSQL; the second
 * opens a local HttpListener and waits for the Http handler to call it.
 */
using System.Net;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The event subscription Create screen (feature EventSubscriptions on) is the wizard, whose last
/// step stores the subscription.
/// </summary>
[Collection("Database")]
public sealed class EventSubscriptionScreenTests : IDisposable
{
    /// <summary>
    /// The base connection comes from the environment variable or a local default, and its Database
    /// is replaced with the name ProgramFixture.Database gives for "event_screen", so the host and
    /// the checks below use that one database.
    /// </summary>
    private readonly string _connection = new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
        ?? "Host=localhost;Username=master;Password=master") { Database = Master.Tests.Startup.ProgramFixture.Database("event_screen") }.ConnectionString;
    private readonly TestServer _server;
    /// <summary>
    /// Cookie name to value, filled from every Set-Cookie header and sent back on every later
    /// request; it is an instance field, so each test starts with an empty jar.
    /// </summary>
    private readonly Dictionary<string, string> _cookies = [];

    /// <summary>
    /// In-memory values are added after the host's own configuration sources, so they override
    /// them: the class's database, a scheduler instance name taken from this class, and the
    /// EventSubscriptions feature turned on.
    /// </summary>
    public EventSubscriptionScreenTests() => _server = Master.Tests.Startup.ProgramFixture.Start(Program.CreateWebHostBuilder([])
        .UseEnvironment("Development")
        .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = _connection,
            ["Quartz:quartz.scheduler.instanceName"] = nameof(EventSubscriptionScreenTests),
            ["FeatureManagement:EventSubscriptions"] = "true",
        })));

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task TheCreateScreenIsTheWizardAndItsLastStepStoresTheSubscription()
    {
        // Signing in first puts the administrator's session cookies in the jar before the Create
        // page is read.
        await SignInAsync();
        // A Guid in "N" format (32 hex digits) makes the name unique, so the select by Name below
        // finds only this run's row in the shared database.
        var name = $"wizard-{Guid.NewGuid():N}";

        var page = await Send(HttpMethod.Get, "/EventSubscriptions/Create");
        // CurrentStepIndex 2 is the last step; the Data fields carry the whole subscription in one
        // post, and no earlier step is posted.
        var finished = await Request(HttpMethod.Post, "/EventSubscriptions/WizardFinish", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["WizardId"] = Regex.Match(page, "name=\"WizardId\" value=\"([^\"]+)\"").Groups[1].Value, ["CurrentStepIndex"] = "2",
            ["Data.Name"] = name, ["Data.IsActive"] = "true", ["Data.ObservableEntityType"] = "DataQueue", ["Data.ObservableEntityId"] = "7",
            ["Data.ObservableEntityStatus"] = "0", ["Data.HandlerType"] = "StartWorkItem", ["Data.ActionEntityId"] = "9",
        }));

        // The Create page has to show the wizard's Data.Name field and not the NavigationUrl
        // field.
        Assert.Contains("name=\"Data.Name\"", page);
        Assert.DoesNotContain("name=\"NavigationUrl\"", page);
        // A finished wizard answers with an HX-Redirect header to the list, not with a 302;
        // GetValues throws if the header is missing, and Single fails if it comes more than once.
        Assert.Equal("/EventSubscriptions", finished.Headers.GetValues("HX-Redirect").Single());
        await using var db = new NpgsqlConnection(_connection);
        await db.OpenAsync();
        // The three columns are joined into one string so a single scalar checks them all: type
        // DataQueue with ids 7 and 9 must come back as "DataQueueStateChangedMessage 7 9".
        await using var query = new NpgsqlCommand(
            "select \"InternalEventMessageName\" || ' ' || \"ObservableEntityId\" || ' ' || \"ActionEntityId\" from \"EventSubscription\" where \"Name\" = @name", db);
        query.Parameters.AddWithValue("name", name);
        Assert.Equal("DataQueueStateChangedMessage 7 9", await query.ExecuteScalarAsync());
    }

    /// <summary>
    /// An Http handler has no action entity to choose: the page's script posts 0 for it, as the V2 API
    /// does, and the handler sends its request to the Url of its parameters.
    /// </summary>
    [Fact]
    public async Task AnHttpSubscriptionMadeThroughTheWizardSendsItsRequest()
    {
        await SignInAsync();
        // The queue is inserted in its own committed transaction, so its Id is set before it is
        // posted as the watched entity.
        var factory = _server.Services.GetRequiredService<IMasterDatabaseFactory>();
        var queue = new DataQueue { Name = $"hooked-{Guid.NewGuid():N}" };
        await factory.RunInTransactionAsync(async db => { db.Insert(queue); await db.CommitAsync(); });
        using var listener = new HttpListener();
        // Next's upper bound is exclusive, so the port is in 20000..29999 on the loopback address;
        // the listener is started before the subscription is stored.
        var port = Random.Shared.Next(20000, 30000);
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        var page = await Send(HttpMethod.Get, "/EventSubscriptions/Create");
        var finished = await Request(HttpMethod.Post, "/EventSubscriptions/WizardFinish", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["WizardId"] = Regex.Match(page, "name=\"WizardId\" value=\"([^\"]+)\"").Groups[1].Value, ["CurrentStepIndex"] = "2",
            ["Data.Name"] = queue.Name, ["Data.IsActive"] = "true", ["Data.ObservableEntityType"] = "DataQueue", ["Data.ObservableEntityId"] = queue.Id.ToString(),
            ["Data.ObservableEntityStatus"] = "0", ["Data.HandlerType"] = "Http", ["Data.ActionEntityId"] = "0",
            ["Data.ActionParameters[0].Name"] = "Url", ["Data.ActionParameters[0].Type"] = "custom", ["Data.ActionParameters[0].ParameterValue"] = $"http://127.0.0.1:{port}/hook",
            ["Data.ActionParameters[1].Name"] = "Method", ["Data.ActionParameters[1].Type"] = "custom", ["Data.ActionParameters[1].ParameterValue"] = "PUT",
        }));
        // A new item in the watched queue raises the queue's state change; it is inserted only
        // after WizardFinish has stored the subscription.
        var item = new DataQueueItem { DataQueueId = queue.Id, CreationTime = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db => { db.Insert(item); await db.CommitAsync(); });
        // Waits at most 20 seconds for the handler's request; if none comes, WaitAsync throws
        // TimeoutException and the test fails.
        var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(20));
        // Closing the response lets the handler's request complete.
        context.Response.Close();

        // The page must load the handlerTarget script.
        Assert.Contains("js/eventSubscriptions/handlerTarget.js", page);
        Assert.Equal("/EventSubscriptions", finished.Headers.GetValues("HX-Redirect").Single());
        // Method and path are compared as one tuple, so a mismatch reports both.
        Assert.Equal(("PUT", "/hook"), (context.Request.HttpMethod, context.Request.Url!.AbsolutePath));
    }

    /// <summary>
    /// The GET gives the login page's antiforgery token and sets the cookies that must go with it;
    /// the POST's response is not checked, so a failed sign-in only shows in later assertions.
    /// </summary>
    private async Task SignInAsync()
    {
        var login = await Send(HttpMethod.Get, "/Identity/Account/Login");
        await Request(HttpMethod.Post, "/Identity/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!",
            ["__RequestVerificationToken"] = Regex.Match(login, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value,
        }));
    }

    /// <summary>
    /// Request with no body, returning only the response text.
    /// </summary>
    private async Task<string> Send(HttpMethod method, string url) =>
        await (await Request(method, url, null)).Content.ReadAsStringAsync();

    /// <summary>
    /// Each call takes a new client from the TestServer; cookies go with the request because they
    /// are added by hand, not kept by the client.
    /// </summary>
    private async Task<HttpResponseMessage> Request(HttpMethod method, string url, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        // All cookies go into one Cookie header as "name=value" pairs joined by "; ".
        if (_cookies.Count > 0) request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => $"{c.Key}={c.Value}")));
        var response = await _server.CreateClient().SendAsync(request);
        // If there is no Set-Cookie header, TryGetValues gives false and the loop runs over an
        // empty collection.
        foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var set) ? set : [])
        {
            // Only the part before the first ';' is kept, which drops attributes such as path;
            // Split with a count of 2 keeps any '=' inside the value, e.g. "a=b=c; path=/" gives
            // key "a" and value "b=c".
            var pair = cookie.Split(';')[0].Split('=', 2);
            // A later cookie of the same name replaces the earlier value.
            _cookies[pair[0]] = pair[1];
        }
        return response;
    }
}
