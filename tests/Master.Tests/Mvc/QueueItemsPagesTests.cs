/*
 * Checks the queue item pages: statistics and table, cancel, and clone. Each test seeds one item
 * in a queue of its own straight through the database context, then signs in as admin and reads
 * pages through BrowserSession. xUnit builds a new instance for every test, so every test gets its
 * own server, which Dispose stops.
 */
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Infrastructure.Database;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The pages of a data queue's items through the program's own host: the items page with its
/// statistics and table, the cancel page and the clone page.
/// </summary>
[Collection("Database")]
public sealed class QueueItemsPagesTests : IDisposable
{
    /// <summary>
    /// This runs once per test, because xUnit constructs the class for each test.
    /// </summary>
    private readonly TestServer _server = ProgramFixture.Start("queue_items");
    private readonly BrowserSession _browser;

    public QueueItemsPagesTests() => _browser = new BrowserSession(_server);

    [Fact]
    public async Task QueuePageShowsTheStatisticsOfItsItemsAndTheirTable()
    {
        var item = await SeedAsync(QueueItemStatus.New);
        await _browser.AdminAsync();

        var page = await _browser.ReadAsync($"/QueueItems/Index/{item.DataQueueId}");

        // The queue holds only the seeded item, so the second label of the "New" statistic must
        // read 1.
        Assert.Matches("id=\"currentValuesNew\"[^>]*>\\s*<label[^>]*>[^<]*</label>\\s*<label[^>]*>1</label>", page);
        Assert.Contains("id=\"queueItems-table\"", page);
        Assert.Contains("var tabulatorColumnDefinitions = {\"queueItems\":", page);

        // A FilterSet cookie that does not read as JSON leaves the page its default filter.
        _browser.SetCookie("FilterSet", "{bad");
        // After the bad cookie is set, the page must still render its table.
        Assert.Contains("id=\"queueItems-table\"", await _browser.ReadAsync($"/QueueItems/Index/{item.DataQueueId}"));
    }

    [Fact]
    public async Task CancelPageCancelsAnItemAndSaysSoWhenItIsCancelledAlready()
    {
        var item = await SeedAsync(QueueItemStatus.New);
        await _browser.AdminAsync();
        var page = await _browser.ReadAsync($"/QueueItems/CancelItem?queueItemId={item.Id}");
        // The form carries the antiforgery token read from the cancel page, so the posts below are
        // accepted.
        var form = new Dictionary<string, string>
        {
            ["Id"] = item.Id.ToString(), ["DataQueueId"] = item.DataQueueId.ToString(), ["__RequestVerificationToken"] = BrowserSession.TokenOf(page),
        };

        var cancelled = await _browser.ReadAsync("/QueueItems/CancelItem", form);
        // The same form is posted twice; the second post finds the item already cancelled and
        // reports InvalidState.
        var again = await _browser.ReadAsync("/QueueItems/CancelItem", form);

        Assert.DoesNotContain("InvalidState", cancelled);
        Assert.Contains("<li>InvalidState</li>", again);
    }

    [Fact]
    public async Task ClonePageOffersTheFinishedItemsFields()
    {
        var item = await SeedAsync(QueueItemStatus.Processed);
        await _browser.AdminAsync();

        var page = await _browser.ReadAsync($"/QueueItems/CloneItem?queueItemId={item.Id}");

        Assert.Contains("action=\"/QueueItems/CloneItem\"", page);
        // The clone form must be prefilled with the seeded item's Data value, "item data".
        Assert.Contains($"name=\"Data\" value=\"{item.Data}\"", page);
    }

    private async Task<DataQueueItem> SeedAsync(QueueItemStatus status)
    {
        // The context comes from the factory and is disposed when this method returns, apart from
        // any request's context.
        await using var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        var item = new DataQueueItem
        {
            Queue = new DataQueue { Name = $"queue-{Guid.NewGuid():N}", CreatedOn = DateTime.UtcNow },
            Status = status, CreationTime = DateTime.UtcNow, Data = "item data",
        };
        db.Add(item);
        await db.SaveChangesAsync();
        // After SaveChanges the item carries the Id and DataQueueId that the database assigned,
        // and the tests build their page addresses from those.
        return item;
    }

    public void Dispose() => _server.Dispose();
}
