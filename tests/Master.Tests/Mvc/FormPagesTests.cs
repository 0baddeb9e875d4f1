using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The shared generic Create view: a signed-in administrator creates an agent group through its form.
/// </summary>
[Collection("Database")]
public sealed class FormPagesTests : IDisposable
{
    private readonly string _connection = new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
        ?? "Host=localhost;Username=master;Password=master") { Database = Master.Tests.Startup.ProgramFixture.Database("form") }.ConnectionString;
    private readonly TestServer _server;
    private readonly Dictionary<string, string> _cookies = [];

    public FormPagesTests() => _server = Master.Tests.Startup.ProgramFixture.Start(Program.CreateWebHostBuilder([])
        .UseEnvironment("Development")
        .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = _connection,
            ["Quartz:quartz.scheduler.instanceName"] = nameof(FormPagesTests),
        })));

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task AdministratorCreatesAnAgentGroupThroughItsForm()
    {
        await Post("/Identity/Account/Login", new() { ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!" });
        var name = $"form-{Guid.NewGuid():N}";

        var page = await Send(HttpMethod.Get, "/AgentGroups/Create");
        Assert.Contains("name=\"Name\"", page);
        var saved = await Post("/AgentGroups/Create", new() { ["Id"] = "0", ["Name"] = name, ["Description"] = "made by the form" });

        Assert.Equal("/AgentGroups", saved.Headers.Location?.OriginalString);
        await using var db = new NpgsqlConnection(_connection);
        await db.OpenAsync();
        await using var query = new NpgsqlCommand("select \"Description\" from \"AgentGroup\" where \"Name\" = @name", db);
        query.Parameters.AddWithValue("name", name);
        Assert.Equal("made by the form", await query.ExecuteScalarAsync());
    }

    [Fact]
    public async Task SettingsPageShowsTheValueItsControlStored()
    {
        await Post("/Identity/Account/Login", new() { ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!" });
        var limit = Random.Shared.Next(100, 10000).ToString();

        Assert.True((await Request(HttpMethod.Get, "/Settings/UpdateCsvExportRecordsLimit?limit=" + limit, null)).IsSuccessStatusCode);

        Assert.Contains($"id=\"csvExportRecordsLimit\" value=\"{limit}\"", await Send(HttpMethod.Get, "/Settings"));
        Assert.Contains("/Settings/GetMaintenanceStatus", await Send(HttpMethod.Get, "/Maintenance"));
    }

    [Fact]
    public async Task PagesOfTheSharedLayoutHaveJQueryUiForTheirDialogs()
    {
        await Post("/Identity/Account/Login", new() { ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!" });

        // The IDP process page shows a queue item's result with jQuery UI's dialog().
        var script = Regex.Match(await Send(HttpMethod.Get, "/Maintenance"), "<script src=\"(/lib/jqueryui/jquery-ui.min.js[^\"]*)\"");
        Assert.True(script.Success);
        Assert.Contains("ui.dialog", await Send(HttpMethod.Get, script.Groups[1].Value));
    }

    private async Task<HttpResponseMessage> Post(string url, Dictionary<string, string> fields)
    {
        var form = await Send(HttpMethod.Get, url);
        fields["__RequestVerificationToken"] = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var response = await Request(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return response;
    }

    private async Task<string> Send(HttpMethod method, string url) =>
        await (await Request(method, url, null)).Content.ReadAsStringAsync();

    private async Task<HttpResponseMessage> Request(HttpMethod method, string url, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (_cookies.Count > 0) request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => $"{c.Key}={c.Value}")));
        var response = await _server.CreateClient().SendAsync(request);
        foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var set) ? set : [])
        {
            var pair = cookie.Split(';')[0].Split('=', 2);
            _cookies[pair[0]] = pair[1];
        }
        return response;
    }
}
