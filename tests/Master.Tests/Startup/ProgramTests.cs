using System.Net;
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
    public TestServer Server { get; }

    public ProgramFixture()
    {
        var connection = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
            ?? "Host=localhost;Username=master;Password=master") { Database = Master.Tests.Startup.ProgramFixture.Database("program") };
        var builder = Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = connection.ConnectionString,
                // Quartz keeps its schedulers by name in the process; other tests have their own.
                ["Quartz:quartz.scheduler.instanceName"] = nameof(ProgramTests),
            }));
        Server = Start(builder);
    }

    /// <summary>
    /// Quartz keeps its log provider in a static: a host disposed before leaves it on a disposed
    /// logger factory, so each test host starts with a fresh one.
    /// </summary>
    public static TestServer Start(IWebHostBuilder builder)
    {
        Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
        return new TestServer(builder);
    }

    public void Dispose() => Server.Dispose();

    /// <summary>
    /// A database of the test's own beside the one the environment names (master_tests gives
    /// master_tests_program), so that two checkouts can run their tests at once.
    /// </summary>
    public static string Database(string name) => new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection") ?? "Database=master_tests").Database + "_" + name;
}

[Collection("Database")]
public sealed class ProgramTests(ProgramFixture fixture) : IClassFixture<ProgramFixture>
{
    [Fact]
    public async Task SeededAdministratorSignsInAndReachesMonitoring()
    {
        var client = fixture.Server.CreateClient();
        var signedIn = await SignInAsync(client, "/Identity/Account/Login");
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);

        var monitoring = new HttpRequestMessage(HttpMethod.Get, "/monitoring");
        monitoring.Headers.Add("Cookie", Cookies(signedIn));
        var response = await client.SendAsync(monitoring);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("_framework/blazor.web.js", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DesktopSignInHandsOverACodeThatBuysOneTokenPair()
    {
        var client = fixture.Server.CreateClient();
        var signedIn = await SignInAsync(client, "/Identity/Account/Login?returnUrl=" + Uri.EscapeDataString("http://127.0.0.1:5999/callback"));

        var callback = signedIn.Headers.Location!.OriginalString;
        Assert.StartsWith("/Identity/Account/DesktopCallback", callback);
        var code = Regex.Match(callback, "code=([0-9A-F]+)").Groups[1].Value;
        var body = new StringContent($"{{\"grant_type\":\"authorization_code\",\"code\":\"{code}\"}}", System.Text.Encoding.UTF8, "application/json");
        var tokens = await client.PostAsync("/api/v2/auth/token", body);
        Assert.Equal(HttpStatusCode.OK, tokens.StatusCode);
        Assert.Contains("access_token", await tokens.Content.ReadAsStringAsync());

        body = new StringContent($"{{\"grant_type\":\"authorization_code\",\"code\":\"{code}\"}}", System.Text.Encoding.UTF8, "application/json");
        Assert.NotEqual(HttpStatusCode.OK, (await client.PostAsync("/api/v2/auth/token", body)).StatusCode);
    }

    [Fact]
    public async Task SeededAdministratorHoldsEveryPermissionForTheNavigation()
    {
        using var scope = fixture.Server.Services.CreateScope();
        var admin = await scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<EVVIVIO.Master.Common.UserAuth.MasterAppUser>>().FindByNameAsync("admin");
        var cache = await scope.ServiceProvider.GetRequiredService<EVVIVIO.Master.BusinessLogic.Abstractions.Cache.IMasterUserCacheService>().GetOrCreateAsync(admin!.Id);

        Assert.Equal(Enum.GetValues<EVVIVIO.Master.Common.Enums.PermissionEnum>().Length, cache.UserRolesPermissionList.Count);
    }

    private static async Task<HttpResponseMessage> SignInAsync(HttpClient client, string loginPath)
    {
        var page = await client.GetAsync(loginPath);
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        var token = Regex.Match(await page.Content.ReadAsStringAsync(), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var login = new HttpRequestMessage(HttpMethod.Post, loginPath)
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!", ["__RequestVerificationToken"] = token,
            }),
        };
        login.Headers.Add("Cookie", Cookies(page));
        return await client.SendAsync(login);
    }

    private static string Cookies(HttpResponseMessage response) =>
        string.Join("; ", response.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));

    [Fact]
    public async Task AnonymousScreenRequestIsSentToSignIn()
    {
        var response = await fixture.Server.CreateClient().GetAsync("/Agents");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith("/Identity/Account/Login", response.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task ApiCallWithoutTokenIsRefused()
    {
        var response = await fixture.Server.CreateClient().PostAsync("/api/System/CleanUpMemory", null);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
