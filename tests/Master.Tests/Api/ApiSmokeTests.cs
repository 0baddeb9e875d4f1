/*
 * Runs HTTP smoke tests against the machine APIs of a TestServer that one class fixture starts and
 * every test in the class shares. Each test takes a fresh client from
 * ProgramFixture.ApiClientAsync and checks status codes, bodies or stored values. Some tests first
 * seed rows, either by raw SQL through Npgsql or through the server's own DbContext factory, and
 * then call the API against those rows. Keys and names carry a new GUID, so rows left in the
 * shared database by other tests never collide.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Infrastructure.Database;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Api;

/// <summary>
/// The machine APIs called as their clients call them, through the program as Program builds it,
/// in a database of its own.
/// </summary>
public sealed class ApiSmokeFixture : IDisposable
{
    /// <summary>
    /// The host is started under the name api_smoke; the audit and Idp tests pass the same name to
    /// ProgramFixture.Connection to reach its database directly.
    /// </summary>
    public TestServer Server { get; } = ProgramFixture.Start("api_smoke", new()
    {
        ["FeatureManagement:Idp"] = "true", ["FeatureManagement:AuditAPI"] = "true", ["FeatureManagement:UseNewMethodForCloningDataQueueItem"] = "true",
    });

    /// <summary>
    /// As an xUnit class fixture, this runs once, after every test of the class has finished.
    /// </summary>
    public void Dispose() => Server.Dispose();
}

// One test host at a time: Quartz keeps its log provider in a static, which a host disposed in parallel breaks.
[Collection("Database")]
public sealed class ApiSmokeTests(ApiSmokeFixture fixture) : IClassFixture<ApiSmokeFixture>
{
    private Task<HttpClient> AdminClientAsync() => ProgramFixture.ApiClientAsync(fixture.Server);

    [Fact]
    public async Task BearerTokenUserIsTheCurrentUser()
    {
        var client = await AdminClientAsync();

        var current = await client.GetFromJsonAsync<JsonElement>("/api/v2/users/current");

        // The client from AdminClientAsync is expected to act as the user admin.
        Assert.Equal("admin", current.GetProperty("userName").GetString());
    }

    [Fact]
    public async Task NuGetServiceIndexAcceptsBasicWithPersonalAccessToken()
    {
        var client = await AdminClientAsync();
        var created = await client.PostAsJsonAsync("/api/v2/personal-access-tokens", new { name = "feed", scopes = new[] { "Nuget" } });
        // The token is read from the creation response and then used below as the Basic password
        // for the user admin, not as a bearer token.
        var pat = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();

        // A plain client with no bearer header, so only the Basic header can authenticate this
        // request.
        var feed = fixture.Server.CreateClient();
        feed.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"admin:{pat}")));
        var response = await feed.GetAsync("/api/nuget/v3/index.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task CreatedHostShowsItsKey()
    {
        var client = await AdminClientAsync();
        var created = await (await client.PostAsJsonAsync("/api/v2/hosts", new { name = "smoke host" })).Content.ReadFromJsonAsync<JsonElement>();

        var host = await client.GetFromJsonAsync<JsonElement>($"/api/v2/hosts/{created.GetProperty("id").GetInt64()}");

        // Only checks that a non-empty key comes back for the host just created.
        Assert.NotEqual(Guid.Empty, host.GetProperty("key").GetGuid());
    }

    [Fact]
    public async Task AValueThatIsNoIntegerIsRefusedForAnIntegerParameterAndNotStored()
    {
        var client = await AdminClientAsync();
        var key = $"smoke-int-{Guid.NewGuid():N}";
        // The first call stores 5 with the type Integer. The second call sends no type, and the
        // test expects it to be refused with 400 while the stored value stays "5".
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/Data/SetValueByKey?key={key}&value=5&type=Integer", null)).StatusCode);

        var set = await client.PostAsync($"/api/Data/SetValueByKey?key={key}&value=abc", null);

        Assert.Equal(HttpStatusCode.BadRequest, set.StatusCode);
        Assert.Equal("5", await client.GetStringAsync($"/api/Data/GetValueByKey?key={key}"));
    }

    [Fact]
    public async Task AValueSetThroughTheBodyIsStoredAndAudited()
    {
        var client = await AdminClientAsync();
        var key = $"smoke-ext-{Guid.NewGuid():N}";
        // Counts the audit lines with the success comment by SQL. Other calls may add such lines
        // too, so the test compares the count before and after (one more) instead of an absolute
        // number.
        async Task<long> AuditedSetsAsync()
        {
            await using var db = new NpgsqlConnection(ProgramFixture.Connection("api_smoke"));
            await db.OpenAsync();
            await using var count = new NpgsqlCommand("select count(*) from \"AuditLogLine\" where \"Comment\" = @comment", db);
            count.Parameters.AddWithValue("comment", "Data item set value by key successfully");
            return (long)(await count.ExecuteScalarAsync())!;
        }
        var before = await AuditedSetsAsync();

        var set = await client.PostAsJsonAsync("/api/Data/SetValueByKeyExt", new { key, value = "6" });

        Assert.Equal(HttpStatusCode.OK, set.StatusCode);
        Assert.Equal("6", await client.GetStringAsync($"/api/Data/GetValueByKey?key={key}"));
        Assert.Equal(before + 1, await AuditedSetsAsync());
    }

    [Fact]
    public async Task RecognizingATextFileAnswersThatItIsNoImage()
    {
        var client = await AdminClientAsync();
        var template = $"smoke-idp-{Guid.NewGuid():N}";
        // The template row is inserted directly, so that the Recognize route finds a template by
        // this name and the test reaches the image check.
        await using (var db = new NpgsqlConnection(ProgramFixture.Connection("api_smoke")))
        {
            await db.OpenAsync();
            await using var insert = new NpgsqlCommand("insert into \"IdpTemplate\" (\"Name\", \"CreatedOn\") values (@name, now())", db);
            insert.Parameters.AddWithValue("name", template);
            await insert.ExecuteNonQueryAsync();
        }

        var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("just some text")), "file", "notes.txt" } };
        var response = await client.PostAsync($"/api/Idp/Recognize/{template}", form);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The exact body text is part of the assertion, not just the 400.
        Assert.Equal("Attached file is not image.", await response.Content.ReadAsStringAsync());
    }

    private async Task SaveAsync(params object[] entities)
    {
        // Uses a context from the server's own factory. EF Core fills in the generated Ids on the
        // entity objects during SaveChanges, and the tests then put those Ids in URLs.
        await using var db = await fixture.Server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        db.AddRange(entities);
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task AQueueItemIsClonedThroughItsOwnQueueOnly()
    {
        var now = DateTime.UtcNow;
        // Two queues, but the item below belongs to queue only.
        DataQueue queue = new() { Name = $"clone-{Guid.NewGuid():N}", CreatedOn = now }, other = new() { Name = $"other-{Guid.NewGuid():N}", CreatedOn = now };
        var item = new DataQueueItem { Queue = queue, Status = QueueItemStatus.Failed, Data = "{}", CreationTime = now };
        await SaveAsync(queue, other, item);
        var client = await AdminClientAsync();

        // The item exists but not in other, so cloning through other is expected to give 404,
        // while cloning through its own queue gives 200.
        var refused = await client.PostAsJsonAsync($"/api/v2/dataQueues/{other.Id}/items/{item.Id}/clone", new { });
        var cloned = await client.PostAsJsonAsync($"/api/v2/dataQueues/{queue.Id}/items/{item.Id}/clone", new { });

        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
        Assert.Equal(HttpStatusCode.OK, cloned.StatusCode);
    }

    [Fact]
    public async Task TheTaskInfoOfAWorkQueueListsOnlyTheAskedWorksItems()
    {
        var now = DateTime.UtcNow;
        var queue = new WorkQueue { Name = $"info-{Guid.NewGuid():N}", CreatedOn = now };
        var project = new RpaProject { Name = queue.Name, CreatedOn = now };
        // Two work definitions share one queue and one project, and each gets one new item. Asking
        // with asked.Id must return an array of exactly one element.
        WorkDefinition asked = new() { Name = "asked", Project = project, WorkQueue = queue }, other = new() { Name = "other", Project = project, WorkQueue = queue };
        await SaveAsync(new WorkItem { WorkDefinition = asked, WorkQueue = queue, WorkStatus = WorkStatus.New, CreationTime = now },
            new WorkItem { WorkDefinition = other, WorkQueue = queue, WorkStatus = WorkStatus.New, CreationTime = now });
        var client = await AdminClientAsync();

        var info = await client.GetFromJsonAsync<JsonElement>($"/api/TaskQueues/GetTaskInfo?taskQueueId={queue.Id}&taskId={asked.Id}");

        Assert.Equal(1, info.GetArrayLength());
    }
}
