/*
 * Drives the shared Create and Delete views as a browser would, through BrowserSession on a test
 * server that works against the "form" database. Each test signs in as the administrator, reads or
 * posts a page's form, and checks the status code, the redirect target or the page text; some also
 * read the saved row back with Npgsql through ProgramFixture.Connection("form"). SaveAsync writes
 * entities through the program's own DbContext factory, so seeded rows have their ids before the
 * Delete pages are posted. Names carry a Guid so tests sharing the database do not clash.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.Infrastructure.Database;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The shared generic Create view: a signed-in administrator creates an agent group through its form;
/// the Delete views: a refused delete names what still uses the item.
/// </summary>
[Collection("Database")]
public sealed class FormPagesTests : IDisposable
{
    /// <summary>
    /// Started per test instance on the "form" database, the same one that
    /// ProgramFixture.Connection("form") opens for the checks.
    /// </summary>
    private readonly TestServer _server = ProgramFixture.Start("form");
    private readonly BrowserSession _browser;

    public FormPagesTests() => _browser = new BrowserSession(_server);

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task AdministratorCreatesAnAgentGroupThroughItsForm()
    {
        await _browser.AdminAsync();
        var name = $"form-{Guid.NewGuid():N}";

        var page = await _browser.ReadAsync("/AgentGroups/Create");
        Assert.Contains("name=\"Name\"", page);
        // Id is sent as "0" with the typed Name and Description.
        var saved = await _browser.PostAsync("/AgentGroups/Create", "/AgentGroups/Create", new() { ["Id"] = "0", ["Name"] = name, ["Description"] = "made by the form" });

        // A saved form redirects to the list; a form with errors is shown again with 200, as the
        // key test below checks.
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        Assert.Equal("/AgentGroups", saved.Headers.Location?.OriginalString);
        await using var db = new NpgsqlConnection(ProgramFixture.Connection("form"));
        await db.OpenAsync();
        await using var query = new NpgsqlCommand("select \"Description\" from \"AgentGroup\" where \"Name\" = @name", db);
        query.Parameters.AddWithValue("name", name);
        Assert.Equal("made by the form", await query.ExecuteScalarAsync());
    }

    [Fact]
    public async Task AdministratorCreatesAMailAccountWithTheHiddenFieldsOfItsForm()
    {
        await _browser.AdminAsync();
        var page = await _browser.ReadAsync("/MailAccounts/Create");
        // Collects the hidden Id inputs of the Smtp and Imap adjustments, keyed by their names;
        // the pattern matches only inputs whose name attribute comes before their value.
        var fields = Regex.Matches(page, "<input[^>]*name=\"((?:Smtp|Imap)Adjustments\\.Id)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        // Both hidden fields must be on the page before they are posted back with the typed
        // fields.
        Assert.Equal(2, fields.Count);
        fields["Id"] = "0";
        fields["Name"] = $"mail-{Guid.NewGuid():N}";
        fields["Email"] = "robot@example.com";

        var saved = await _browser.PostAsync("/MailAccounts/Create", "/MailAccounts/Create", fields);

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
    }

    [Fact]
    public async Task AdministratorCreatesAWarehouseSettingFromTheFieldsOfItsCreatePage()
    {
        await _browser.AdminAsync();
        var page = await _browser.ReadAsync("/WarehouseSettings/Create");

        // The browser sends the form only when each required field holds a value: the hidden Id has its own, the user types Name and Path.
        Assert.Equal(["Id", "Name", "Path"], Regex.Matches(page, "<(?:input|select|textarea)[^>]*data-val-required[^>]*name=\"([^\"]+)\"").Select(m => m.Groups[1].Value));
        var saved = await _browser.PostAsync("/WarehouseSettings/Create", "/WarehouseSettings/Create", new() { ["Id"] = "0", ["Name"] = "warehouse", ["Path"] = $"/srv/rpa/{Guid.NewGuid():N}" });

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
    }

    [Fact]
    public async Task TheScheduleDefinitionCreatePageImportsAndExportsACalendarCsvAndSavesTheImportedDatesInRussian()
    {
        await _browser.AdminAsync();
        // Posting culture "ru" to SetLanguage switches the session's language before the Create
        // page is read.
        await _browser.PostAsync("/ScheduleTypes/Create", "/Home/SetLanguage", new() { ["culture"] = "ru", ["returnUrl"] = "/" });
        var name = $"calendar-{Guid.NewGuid():N}";
        // Next year's January is used; the CSV lists days 1 to 28 in one quoted cell under a "Jan"
        // column.
        var year = DateTime.UtcNow.Year + 1;
        var page = await _browser.ReadAsync("/ScheduleTypes/Create");
        var csv = new StringContent($"Year,Jan\r\n{year},\"{string.Join(",", Enumerable.Range(1, 28))}\"");
        // The file goes in the multipart field "csvCalendarData" as "calendar.csv", and the answer
        // is a JSON list of date strings.
        var imported = await _browser.SendAsync(HttpMethod.Post, "/ScheduleTypes/ReadCsvCalendarFile", new MultipartFormDataContent { { csv, "csvCalendarData", "calendar.csv" } });
        // Joined with ';', the list is posted as CalendarData and must be stored unchanged.
        var dates = string.Join(";", (await imported.Content.ReadFromJsonAsync<List<string>>())!);

        // Calendar mode with one start time of 09:00.
        var saved = await _browser.PostAsync("/ScheduleTypes/Create", "/ScheduleTypes/Create",
            new() { ["Id"] = "0", ["Name"] = name, ["ScheduleMode"] = "Calendar", ["CalendarData"] = dates, ["CalendarStartTimes"] = "09:00" });

        Assert.Contains("/ScheduleTypes/ReadCsvCalendarFile", page);
        Assert.Contains("action=\"/ScheduleTypes/ExportCalendarToCsv\"", page);
        // The language form on the page must carry the chosen culture.
        Assert.Contains("name=\"culture\" value=\"ru\"", page);
        // The import gives the January days that the CSV does not list: with 1..28 listed, only
        // the 29th, 30th and 31st, in yyyy-MM-dd even under the Russian culture.
        Assert.Equal($"{year}-01-29;{year}-01-30;{year}-01-31", dates);
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        await using var db = new NpgsqlConnection(ProgramFixture.Connection("form"));
        await db.OpenAsync();
        await using var query = new NpgsqlCommand("select \"CalendarData\" from \"ScheduleDefinition\" where \"Name\" = @name", db);
        query.Parameters.AddWithValue("name", name);
        Assert.Equal(dates, await query.ExecuteScalarAsync());
    }

    [Theory]
    [InlineData("/Agents/Create", "AgentKey")]
    [InlineData("/Hosts/Create", "HostKey")]
    public async Task AKeyThatIsNoGuidIsShownAsAFormErrorNotAServerError(string url, string keyField)
    {
        await _browser.AdminAsync();

        // "not-a-key" cannot parse as a Guid.
        var saved = await _browser.PostAsync(url, url, new() { ["Id"] = "0", ["Name"] = $"key-{Guid.NewGuid():N}", [keyField] = "not-a-key" });

        // The form comes back with 200 and a validation message bound to the key field, not a 500.
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        Assert.Contains($"field-validation-error\" data-valmsg-for=\"{keyField}\"", await saved.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SettingsPageShowsTheValueItsControlStored()
    {
        await _browser.AdminAsync();
        // Next's upper bound is exclusive, so the limit is 100..9999.
        var limit = Random.Shared.Next(100, 10000).ToString();

        // The setting is changed by a GET with the limit in the query; any 2xx passes.
        Assert.True((await _browser.SendAsync(HttpMethod.Get, "/Settings/UpdateCsvExportRecordsLimit?limit=" + limit)).IsSuccessStatusCode);

        Assert.Contains($"id=\"csvExportRecordsLimit\" value=\"{limit}\"", await _browser.ReadAsync("/Settings"));
        // The Maintenance page must reference the GetMaintenanceStatus endpoint.
        Assert.Contains("/Settings/GetMaintenanceStatus", await _browser.ReadAsync("/Maintenance"));
    }

    [Fact]
    public async Task PagesOfTheSharedLayoutHaveJQueryUiForTheirDialogs()
    {
        await _browser.AdminAsync();

        // The IDP process page shows a queue item's result with jQuery UI's dialog().
        var script = Regex.Match(await _browser.ReadAsync("/Maintenance"), "<script src=\"(/lib/jqueryui/jquery-ui.min.js[^\"]*)\"");
        Assert.True(script.Success);
        Assert.Contains("ui.dialog", await _browser.ReadAsync(script.Groups[1].Value));
    }

    [Fact]
    public async Task ARefusedAgentGroupOrAccessGroupDeleteNamesWhatUsesIt()
    {
        var agent = $"bound-{Guid.NewGuid():N}";
        var group = new AgentGroup { Name = $"group-{Guid.NewGuid():N}" };
        var accessGroup = new AccessGroup { Name = $"access-{Guid.NewGuid():N}" };
        // One agent is linked to both the agent group and the access group; saving the agent's
        // graph also inserts the group and the access group and gives them ids.
        await SaveAsync(new Agent { Name = agent, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow, AgentGroups = { group }, AccessGroup = accessGroup });
        await _browser.AdminAsync();

        // A refused agent group delete answers with a redirect; the page it points to must link
        // the agent by name.
        var refused = await _browser.PostAsync($"/AgentGroups/Delete/{group.Id}", $"/AgentGroups/Delete/{group.Id}", new() { ["Id"] = group.Id.ToString() });
        // A refused access group delete answers with a page directly, and that page must name the
        // entity type Agent.
        var refusedAccessGroup = await _browser.PostAsync($"/AccessGroups/Delete/{accessGroup.Id}", $"/AccessGroups/Delete/{accessGroup.Id}", new() { ["Id"] = accessGroup.Id.ToString() });

        Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
        Assert.Contains($">{agent}</a>", await _browser.ReadAsync(refused.Headers.Location!.OriginalString));
        Assert.Contains("<p>Agent</p>", await refusedAccessGroup.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AWorkflowAWorkDefinitionAndADataQueueThatASubscriptionUsesAreKeptAndNameIt()
    {
        var tag = Guid.NewGuid().ToString("N");
        var workflow = new WorkflowSchema { Name = "wf-" + tag, ActivitySequence = "{}", CreatedOn = DateTime.UtcNow };
        var definition = new WorkDefinition { Name = "wd-" + tag, Project = new RpaProject { Name = "project-" + tag } };
        var queue = new DataQueue { Name = "queue-" + tag, CreatedOn = DateTime.UtcNow };
        await SaveAsync(workflow, definition, queue);
        // The first subscription watches the queue; the other two name the workflow and the work
        // definition as the entity their handler acts on.
        await SaveAsync(
            new EventSubscription { Name = "watches-queue-" + tag, InternalEventMessageName = "DataQueueStateChangedMessage", ObservableEntityId = queue.Id, HandlerType = EventHandlerTypes.Http, CreatedOn = DateTime.UtcNow },
            new EventSubscription { Name = "starts-wf-" + tag, InternalEventMessageName = "DataQueueStateChangedMessage", ObservableEntityId = 1, HandlerType = EventHandlerTypes.Workflow, ActionEntityId = workflow.Id, CreatedOn = DateTime.UtcNow },
            new EventSubscription { Name = "starts-wd-" + tag, InternalEventMessageName = "DataQueueStateChangedMessage", ObservableEntityId = 1, HandlerType = EventHandlerTypes.WorkItem, ActionEntityId = definition.Id, CreatedOn = DateTime.UtcNow });
        await _browser.AdminAsync();

        // The workflow's Delete form posts its id as lowercase "id", the other forms as "Id".
        var workflowPage = await _browser.PostAsync($"/WorkflowSchemas/Delete/{workflow.Id}", $"/WorkflowSchemas/Delete/{workflow.Id}", new() { ["id"] = workflow.Id.ToString() });
        var definitionPage = await _browser.PostAsync($"/WorkDefinitions/Delete/{definition.Id}", $"/WorkDefinitions/Delete/{definition.Id}", new() { ["Id"] = definition.Id.ToString() });

        Assert.Contains($">starts-wf-{tag}</a>", await workflowPage.Content.ReadAsStringAsync());
        Assert.Contains($">starts-wd-{tag}</a>", await definitionPage.Content.ReadAsStringAsync());
        var queuePage = await (await _browser.PostAsync($"/Queues/Delete/{queue.Id}", $"/Queues/Delete/{queue.Id}", new() { ["Id"] = queue.Id.ToString() })).Content.ReadAsStringAsync();
        // (?s) lets '.' cross lines; the danger alert, the dependent-entities message and the link
        // to the watching subscription must appear in that order.
        Assert.Matches($"(?s)alert-danger.*DependentEntitiesPresentErrorMessage.*>watches-queue-{tag}</a>", queuePage);
        // The page must not show an ErrorMessage row among its details.
        Assert.DoesNotContain("<dt class=\"col-sm-3\">ErrorMessage", queuePage);
    }

    private async Task SaveAsync(params object[] entities)
    {
        // The context comes from the host's factory and is disposed by await using; AddRange
        // tracks the whole graph, so a new related entity, such as the definition's project, is
        // inserted with its parent.
        await using var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        db.AddRange(entities);
        await db.SaveChangesAsync();
    }
}
