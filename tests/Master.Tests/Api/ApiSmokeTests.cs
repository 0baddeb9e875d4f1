using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Npgsql;

namespace Master.Tests.Api;

/// <summary>
/// The machine APIs called as their clients call them, through the program as Program builds it,
/// in a database of its own.
/// </summary>
public sealed class ApiSmokeFixture : IDisposable
{
    public TestServer Server { get; } = ProgramFixture.Start("api_smoke", new() { ["FeatureManagement:Idp"] = "true", ["FeatureManagement:AuditAPI"] = "true" });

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

        Assert.Equal("admin", current.GetProperty("userName").GetString());
    }

    [Fact]
    public async Task NuGetServiceIndexAcceptsBasicWithPersonalAccessToken()
    {
        var client = await AdminClientAsync();
        var created = await client.PostAsJsonAsync("/api/v2/personal-access-tokens", new { name = "feed", scopes = new[] { "Nuget" } });
        var pat = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();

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

        Assert.NotEqual(Guid.Empty, host.GetProperty("key").GetGuid());
    }

    [Fact]
    public async Task AValueThatIsNoIntegerIsRefusedForAnIntegerParameterAndNotStored()
    {
        var client = await AdminClientAsync();
        var key = $"smoke-int-{Guid.NewGuid():N}";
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
        Assert.Equal("Attached file is not image.", await response.Content.ReadAsStringAsync());
    }
}
