using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The list pages through the program's own host: the shared Index page of a controller without
/// its own view, and the page of rows its table loads from the List action.
/// </summary>
[Collection("Database")]
public sealed class ListPagesTests : IDisposable
{
    private static readonly Regex Token = new("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
    private readonly TestServer _server;
    private readonly HttpClient _client;
    private readonly Dictionary<string, string> _cookies = [];

    public ListPagesTests()
    {
        var connection = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
            ?? "Host=localhost;Username=master;Password=master") { Database = "master_list_pages_tests" };
        _server = Master.Tests.Startup.ProgramFixture.Start(Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = connection.ConnectionString,
                ["Quartz:quartz.scheduler.instanceName"] = nameof(ListPagesTests),
            })));
        _client = _server.CreateClient();
    }

    [Fact]
    public async Task SignedInAdminSeesTheAgentsPageAndItsListGivesAPageOfRows()
    {
        var name = $"list-agent-{Guid.NewGuid():N}";
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.Add(new Agent { Name = name, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        var login = await SendAsync(HttpMethod.Get, "/Identity/Account/Login");
        await SendAsync(HttpMethod.Post, "/Identity/Account/Login", new()
        {
            ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!", ["__RequestVerificationToken"] = TokenOf(login),
        });

        var page = await SendAsync(HttpMethod.Get, "/Agents");
        Assert.Contains("id=\"agents-table\"", page);
        Assert.Contains("var tabulatorColumnDefinitions = {\"agents\":", page);

        var list = await SendAsync(HttpMethod.Post, "/Agents/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["Sorters[0].Field"] = "createdOn", ["Sorters[0].Dir"] = "Descending",
            ["FiltersSet.ListName"] = "agents", ["FiltersSet.SearchTerm"] = name, ["__RequestVerificationToken"] = TokenOf(page),
        });
        using var json = JsonDocument.Parse(list);
        Assert.Equal(1, json.RootElement.GetProperty("last_page").GetInt32());
        Assert.Equal(name, json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("agent").GetProperty("name").GetString());
    }

    [Fact]
    public async Task AStoredFilterSetGivesTheAgentsListItsRows()
    {
        var name = $"filter-host-{Guid.NewGuid():N}";
        var host = new Host { Name = name, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.Add(host);
            db.Add(new Agent { Name = $"{name}-on", Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow, Host = host });
            db.Add(new Agent { Name = $"{name}-off", Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        var login = await SendAsync(HttpMethod.Get, "/Identity/Account/Login");
        await SendAsync(HttpMethod.Post, "/Identity/Account/Login", new()
        {
            ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!", ["__RequestVerificationToken"] = TokenOf(login),
        });

        // The filter panel stores the set as the form of Filters/Update, then reads it back by its id.
        var id = await SendAsync(HttpMethod.Post, "/Filters/Update", new()
        {
            ["FilterSet.Name"] = name, ["FilterSet.ListName"] = "Agents", ["FilterSet.SearchTerm"] = name,
            ["FilterSet.CustomFilters[0].FieldId"] = "Host", ["FilterSet.CustomFilters[0].ValueType"] = "List",
            ["FilterSet.CustomFilters[0].FilterElement"] = "Host", ["FilterSet.CustomFilters[0].Value"] = host.Id.ToString(),
        });
        using var stored = JsonDocument.Parse(await SendAsync(HttpMethod.Get, $"/Filters/GetStoredFilterById?id={id}&listName=Agents"));
        var set = stored.RootElement.GetProperty("filterSet");
        var condition = set.GetProperty("customFilters").EnumerateArray().Single();

        var list = await SendAsync(HttpMethod.Post, "/Agents/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["FiltersSet.ListName"] = "Agents", ["FiltersSet.SearchTerm"] = set.GetProperty("searchTerm").GetString()!,
            ["FiltersSet.CustomFilters[0].FieldId"] = condition.GetProperty("fieldId").GetString()!,
            ["FiltersSet.CustomFilters[0].ValueType"] = condition.GetProperty("valueType").ToString(),
            ["FiltersSet.CustomFilters[0].FilterElement"] = condition.GetProperty("filterElement").ToString(),
            ["FiltersSet.CustomFilters[0].Value"] = condition.GetProperty("value").GetString()!,
        });
        using var json = JsonDocument.Parse(list);
        Assert.Equal($"{name}-on", json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("agent").GetProperty("name").GetString());
    }

    private static string TokenOf(string page) => Token.Match(page).Groups[1].Value;

    /// <summary>
    /// Sends the request with the cookies gathered so far; a redirect counts as success.
    /// </summary>
    private async Task<string> SendAsync(HttpMethod method, string path, Dictionary<string, string>? form = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
        if (_cookies.Count > 0)
        {
            request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => $"{c.Key}={c.Value}")));
        }
        var response = await _client.SendAsync(request);
        Assert.True(response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Redirect, $"{path}: {response.StatusCode}");
        foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : [])
        {
            var pair = cookie.Split(';')[0].Split('=', 2);
            _cookies[pair[0]] = pair[1];
        }

        return await response.Content.ReadAsStringAsync();
    }

    public void Dispose()
    {
        _client.Dispose();
        _server.Dispose();
    }
}
