/*
 * Builds the real program on a PostgreSQL database of its own and checks it through its pages, its
 * APIs and its services. ProgramFixture works out the database name and connection string from the
 * ConnectionStrings__DefaultConnection variable and can drop that database first. It puts the
 * connection and a scheduler name into in-memory settings and resets Quartz's static log provider
 * before it creates the TestServer. ProgramTests shares one server on the "program" database
 * across all its facts through the class fixture, so one fact's writes, such as the admin's
 * activity claim, stay visible to the others.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Startup;

/// <summary>
/// The program built as Program builds it (CreateWebHostBuilder with Startup) on the CI PostgreSQL,
/// in a database of its own; one server for the tests of the class.
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    /// <summary>
    /// Created once, when xUnit builds the fixture for the class. It is not fresh, so whatever
    /// earlier runs left in the _program database is still there.
    /// </summary>
    public TestServer Server { get; } = Start("program");

    /// <summary>
    /// The program as Program builds it on the test's own database <paramref name="name"/> (see <see cref="Database"/>),
    /// with more settings; <paramref name="fresh"/> drops the database first, so that what the program seeds at its start is seen.
    /// </summary>
    public static TestServer Start(string name, Dictionary<string, string?>? settings = null, bool fresh = false)
    {
        // Computed before the drop because both the maintenance connection and the program's
        // settings use it.
        var connection = Connection(name);
        if (fresh)
        {
            // Empties this process's pools, so that no idle connection to the database about to be
            // dropped is handed out again afterwards.
            NpgsqlConnection.ClearAllPools();
            // Same host and credentials, but connected to the maintenance database "postgres": a
            // database cannot be dropped by a session that is connected to it.
            using var db = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(connection) { Database = "postgres" }.ConnectionString);
            db.Open();
            // IF EXISTS lets the first run pass. FORCE ends any other sessions still on the
            // database.
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Database(name)}\" WITH (FORCE)", db);
            drop.ExecuteNonQuery();
        }
        // A dictionary the caller passes in is changed in place: it receives the two entries
        // below.
        settings ??= [];
        settings["ConnectionStrings:DefaultConnection"] = connection;
        // Quartz keeps its schedulers by name in the process; each test host has its own.
        settings["Quartz:quartz.scheduler.instanceName"] = name;
        // The in-memory settings are added after the sources the builder has registered so far.
        // They win over those sources for the connection string and the scheduler name.
        return Start(Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(settings)));
    }

    /// <summary>
    /// Quartz keeps its log provider in a static: a host disposed before leaves it on a disposed
    /// logger factory, so each test host starts with a fresh one.
    /// </summary>
    public static TestServer Start(IWebHostBuilder builder)
    {
        // Set before the TestServer is created, because creating the TestServer starts the host.
        Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
        return new TestServer(builder);
    }

    /// <summary>
    /// Only stops the server; the database stays for the next run.
    /// </summary>
    public void Dispose() => Server.Dispose();

    /// <summary>
    /// A database of the test's own beside the one the environment names (master_tests gives
    /// master_tests_program), so that two checkouts can run their tests at once.
    /// </summary>
    public static string Database(string name) => new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection") ?? "Database=master_tests").Database + "_" + name;

    /// <summary>The connection string of the test's own database <paramref name="name"/>.</summary>
    public static string Connection(string name) => new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
        ?? "Host=localhost;Username=master;Password=master") { Database = Database(name) }.ConnectionString;

    /// <summary>A client of the V1 and V2 APIs with the administrator's bearer token.</summary>
    public static async Task<HttpClient> ApiClientAsync(TestServer server)
    {
        // The access token comes from the seeded admin's credentials posted as JSON.
        var client = server.CreateClient();
        var response = await client.PostAsJsonAsync("/api/TokenByBodyData", new { userName = "admin", password = "Admin123!" });
        // GetProperty throws if the answer has no access_token, so a refused sign-in fails here
        // and not at the caller's first API call.
        var token = (await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("access_token").GetString();
        // Set as a default header, so every later request of this client carries the token.
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}

/// <summary>
/// xUnit runs the classes of one collection one after another, so the classes that start program
/// hosts on the database server never run at the same time.
/// </summary>
[Collection("Database")]
public sealed class ProgramTests(ProgramFixture fixture) : IClassFixture<ProgramFixture>
{
    [Fact]
    public async Task SeededAdministratorSignsInAndReachesMonitoring()
    {
        var browser = new BrowserSession(fixture.Server);
        // A redirect is the login page's answer to a good sign-in; the session keeps its cookies
        // for the next request.
        Assert.Equal(HttpStatusCode.Redirect, (await browser.SignInAsync()).StatusCode);

        var response = await browser.SendAsync(HttpMethod.Get, "/monitoring");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Contains("_framework/blazor.web.js", html);
        // Collects the Images/ paths named by src or href, with or without a leading slash, and
        // cuts them at a quote or a query string. For example, src="/Images/a.png?v=2" gives
        // Images/a.png. Distinct means each image is fetched once.
        var images = Regex.Matches(html, "(?:src|href)=\"/?(Images/[^\"?]+)").Select(m => m.Groups[1].Value).Distinct().ToList();
        Assert.NotEmpty(images);
        foreach (var image in images)
        {
            // A new client sends no cookies, so each image must be served without a sign-in.
            Assert.True((await fixture.Server.CreateClient().GetAsync("/" + image)).IsSuccessStatusCode, image);
        }
    }

    [Fact]
    public async Task ParallelPagesOfOneUserAfterTheActivityMarkAllAnswerAndTheClaimHoldsOneValue()
    {
        var browser = new BrowserSession(fixture.Server);
        await browser.AdminAsync();
        Assert.Equal(HttpStatusCode.OK, (await browser.SendAsync(HttpMethod.Get, "/ProjectTemplates")).StatusCode);
        // A direct connection to the fixture's own database, used to age and count the admin's
        // claim.
        await using var db = new NpgsqlConnection(ProgramFixture.Connection("program"));
        await db.OpenAsync();
        // A shared FROM/WHERE fragment that picks the admin's LastActivityDate claims, used by
        // both the update and the count.
        const string adminClaim = "from \"AspNetUserClaims\" where \"ClaimType\" = 'LastActivityDate' and \"UserId\" = (select \"Id\" from \"AspNetUsers\" where \"UserName\" = 'admin')";
        // The last activity a minute ago: the pages below all pass the 30-second mark together.
        await new NpgsqlCommand($"update \"AspNetUserClaims\" set \"ClaimValue\" = @at where \"Id\" in (select \"Id\" {adminClaim})", db)
            { Parameters = { new("at", DateTime.UtcNow.AddMinutes(-1).ToString("O")) } }.ExecuteNonQueryAsync();

        // All eight requests carry the same cookies and start together, so each of them can see
        // the aged claim.
        var pages = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => browser.SendAsync(HttpMethod.Get, "/ProjectTemplates")));

        Assert.All(pages, page => Assert.Equal(HttpStatusCode.OK, page.StatusCode));
        // count(*) comes back as bigint, hence 1L. Exactly one row means the concurrent updates
        // added no duplicate claim.
        Assert.Equal(1L, await new NpgsqlCommand($"select count(*) {adminClaim}", db).ExecuteScalarAsync());
    }

    [Fact]
    public async Task DesktopSignInHandsOverACodeThatBuysOneTokenPair()
    {
        var client = fixture.Server.CreateClient();
        // A loopback returnUrl makes the login hand over a code to the desktop callback instead of
        // a normal redirect.
        var signedIn = await new BrowserSession(fixture.Server).SignInAsync(path: "/Identity/Account/Login?returnUrl=" + Uri.EscapeDataString("http://127.0.0.1:5999/callback"));

        var callback = signedIn.Headers.Location!.OriginalString;
        Assert.StartsWith("/Identity/Account/DesktopCallback", callback);
        // The code is read as uppercase hex. If none is found the value is empty and the exchange
        // below is refused.
        var code = Regex.Match(callback, "code=([0-9A-F]+)").Groups[1].Value;
        var body = new StringContent($"{{\"grant_type\":\"authorization_code\",\"code\":\"{code}\"}}", System.Text.Encoding.UTF8, "application/json");
        var tokens = await client.PostAsync("/api/v2/auth/token", body);
        Assert.Equal(HttpStatusCode.OK, tokens.StatusCode);
        var pair = System.Text.Json.JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement;
        await AssertOpensV2ListAsync(client, pair.GetProperty("access_token").GetString());

        // The same code a second time must not buy another pair.
        body = new StringContent($"{{\"grant_type\":\"authorization_code\",\"code\":\"{code}\"}}", System.Text.Encoding.UTF8, "application/json");
        Assert.NotEqual(HttpStatusCode.OK, (await client.PostAsync("/api/v2/auth/token", body)).StatusCode);

        // The refresh token from the first pair must buy a new access token.
        body = new StringContent($"{{\"grant_type\":\"refresh_token\",\"refresh_token\":\"{pair.GetProperty("refresh_token").GetString()}\"}}", System.Text.Encoding.UTF8, "application/json");
        var refreshed = await client.PostAsync("/api/v2/auth/token", body);
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
        await AssertOpensV2ListAsync(client, System.Text.Json.JsonDocument.Parse(await refreshed.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString());
    }

    private static async Task AssertOpensV2ListAsync(HttpClient client, string accessToken)
    {
        var agents = new HttpRequestMessage(HttpMethod.Get, "/api/v2/agents");
        // Set on this request only, so the client's default headers stay as they were.
        agents.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(agents)).StatusCode);
    }

    [Fact]
    public async Task SeededAdministratorHoldsEveryPermissionForTheNavigation()
    {
        using var scope = fixture.Server.Services.CreateScope();
        // A scope is created because UserManager and the cache service are resolved per scope.
        var admin = await scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<EVVIVIO.Master.Common.UserAuth.MasterAppUser>>().FindByNameAsync("admin");
        var cache = await scope.ServiceProvider.GetRequiredService<EVVIVIO.Master.BusinessLogic.Abstractions.Cache.IMasterUserCacheService>().GetOrCreateAsync(admin!.Id);

        // Compares counts only: one permission entry is expected for each value of PermissionEnum.
        Assert.Equal(Enum.GetValues<EVVIVIO.Master.Common.Enums.PermissionEnum>().Length, cache.UserRolesPermissionList.Count);
    }

    [Fact]
    public void CustomActivitiesAreRegisteredAtStart()
    {
        var registry = fixture.Server.Services.GetRequiredService<EVVIVIO.Master.Workflows.Core.Engine.ActivityRegistry>();

        // The registry is looked up by the activity type's full name.
        Assert.NotNull(registry.Find(typeof(EVVIVIO.Master.Workflows.Activities.HttpRequestActivity).FullName));
    }

    [Fact]
    public async Task TheStylesheetPlacesThePortsOfActivityNodes()
    {
        // The stylesheet is fetched without a sign-in, as static content.
        var css = await fixture.Server.CreateClient().GetStringAsync("/css/blazor-style.css");

        Assert.Contains(".activity-node .diagram-port.top", css);
        Assert.Contains(".activity-node__activity-port {", css);
    }

    [Fact]
    public async Task AnonymousScreenRequestIsSentToSignIn()
    {
        var response = await fixture.Server.CreateClient().GetAsync("/Agents");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // Screens send an anonymous user to the login page rather than answering 401.
        Assert.StartsWith("/Identity/Account/Login", response.Headers.Location!.PathAndQuery);

        // An unknown page is sent to the root.
        var unknown = await fixture.Server.CreateClient().GetAsync("/NoSuchPage");
        // The redirect target is the relative root, compared as the raw Location text.
        Assert.Equal(HttpStatusCode.Redirect, unknown.StatusCode);
        Assert.Equal("/", unknown.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task ApiCallWithoutTokenIsRefused()
    {
        // The API answers 401 and does not redirect to the login page, unlike the screens.
        var response = await fixture.Server.CreateClient().PostAsync("/api/System/CleanUpMemory", null);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
