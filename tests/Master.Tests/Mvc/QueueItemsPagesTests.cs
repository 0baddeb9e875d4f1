using System.Net;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The pages of a data queue's items through the program's own host: the items page with its
/// statistics and table, the cancel page and the clone page.
/// </summary>
[Collection("Database")]
public sealed class QueueItemsPagesTests : IDisposable
{
    private static readonly Regex Token = new("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
    private readonly TestServer _server;
    private readonly HttpClient _client;
    private readonly Dictionary<string, string> _cookies = [];

    public QueueItemsPagesTests()
    {
        var connection = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
            ?? "Host=localhost;Username=master;Password=master") { Database = Master.Tests.Startup.ProgramFixture.Database("queue_items") };
        _server = Master.Tests.Startup.ProgramFixture.Start(Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DefaultConnection"] = connection.ConnectionString,
                ["Quartz:quartz.scheduler.instanceName"] = nameof(QueueItemsPagesTests),
            })));
        _client = _server.CreateClient();
    }

    [Fact]
    public async Task QueuePageShowsTheStatisticsOfItsItemsAndTheirTable()
    {
        var item = await SeedAsync(QueueItemStatus.New);
        await SignInAsync();

        var page = await SendAsync(HttpMethod.Get, $"/QueueItems/Index/{item.DataQueueId}");

        Assert.Matches("id=\"currentValuesNew\"[^>]*>\\s*<label[^>]*>[^<]*</label>\\s*<label[^>]*>1</label>", page);
        Assert.Contains("id=\"queueItems-table\"", page);
        Assert.Contains("var tabulatorColumnDefinitions = {\"queueItems\":", page);
    }

    [Fact]
    public async Task CancelPageCancelsAnItemAndSaysSoWhenItIsCancelledAlready()
    {
        var item = await SeedAsync(QueueItemStatus.New);
        await SignInAsync();
        var page = await SendAsync(HttpMethod.Get, $"/QueueItems/CancelItem?queueItemId={item.Id}");
        var form = new Dictionary<string, string>
        {
            ["Id"] = item.Id.ToString(), ["DataQueueId"] = item.DataQueueId.ToString(), ["__RequestVerificationToken"] = TokenOf(page),
        };

        var cancelled = await SendAsync(HttpMethod.Post, "/QueueItems/CancelItem", form);
        var again = await SendAsync(HttpMethod.Post, "/QueueItems/CancelItem", form);

        Assert.DoesNotContain("InvalidState", cancelled);
        Assert.Contains("<li>InvalidState</li>", again);
    }

    [Fact]
    public async Task ClonePageOffersTheFinishedItemsFields()
    {
        var item = await SeedAsync(QueueItemStatus.Processed);
        await SignInAsync();

        var page = await SendAsync(HttpMethod.Get, $"/QueueItems/CloneItem?queueItemId={item.Id}");

        Assert.Contains("action=\"/QueueItems/CloneItem\"", page);
        Assert.Contains($"name=\"Data\" value=\"{item.Data}\"", page);
    }

    private async Task<DataQueueItem> SeedAsync(QueueItemStatus status)
    {
        await using var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        var item = new DataQueueItem
        {
            Queue = new DataQueue { Name = $"queue-{Guid.NewGuid():N}", CreatedOn = DateTime.UtcNow },
            Status = status, CreationTime = DateTime.UtcNow, Data = "item data",
        };
        db.Add(item);
        await db.SaveChangesAsync();
        return item;
    }

    private async Task SignInAsync()
    {
        var login = await SendAsync(HttpMethod.Get, "/Identity/Account/Login");
        await SendAsync(HttpMethod.Post, "/Identity/Account/Login", new()
        {
            ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!", ["__RequestVerificationToken"] = TokenOf(login),
        });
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
