using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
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
            ?? "Host=localhost;Username=master;Password=master") { Database = "master_program_tests" };
        var builder = Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = connection.ConnectionString,
                // Quartz keeps its schedulers by name in the process; other tests have their own.
                ["Quartz:quartz.scheduler.instanceName"] = nameof(ProgramTests),
            }));
        Server = new TestServer(builder);
    }

    public void Dispose() => Server.Dispose();
}

public sealed class ProgramTests(ProgramFixture fixture) : IClassFixture<ProgramFixture>
{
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
