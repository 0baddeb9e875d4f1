using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The shared generic Create view: a signed-in administrator creates an agent group through its form.
/// </summary>
[Collection("Database")]
public sealed class FormPagesTests : IDisposable
{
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
        var saved = await _browser.PostAsync("/AgentGroups/Create", "/AgentGroups/Create", new() { ["Id"] = "0", ["Name"] = name, ["Description"] = "made by the form" });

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
        var fields = Regex.Matches(page, "<input[^>]*name=\"((?:Smtp|Imap)Adjustments\\.Id)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        Assert.Equal(2, fields.Count);
        fields["Id"] = "0";
        fields["Name"] = $"mail-{Guid.NewGuid():N}";
        fields["Email"] = "robot@example.com";

        var saved = await _browser.PostAsync("/MailAccounts/Create", "/MailAccounts/Create", fields);

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
    }

    [Fact]
    public async Task TheScheduleDefinitionCreatePageImportsAndExportsACalendarCsvAndSavesTheImportedDates()
    {
        await _browser.AdminAsync();
        var name = $"calendar-{Guid.NewGuid():N}";
        var page = await _browser.ReadAsync("/ScheduleTypes/Create");
        var csv = new StringContent($"Year,Jan\r\n{DateTime.UtcNow.Year + 1},\"{string.Join(",", Enumerable.Range(1, 28))}\"");
        var imported = await _browser.SendAsync(HttpMethod.Post, "/ScheduleTypes/ReadCsvCalendarFile", new MultipartFormDataContent { { csv, "csvCalendarData", "calendar.csv" } });
        var dates = string.Join(";", (await imported.Content.ReadFromJsonAsync<List<string>>())!);

        var saved = await _browser.PostAsync("/ScheduleTypes/Create", "/ScheduleTypes/Create",
            new() { ["Id"] = "0", ["Name"] = name, ["ScheduleMode"] = "Calendar", ["CalendarData"] = dates, ["CalendarStartTimes"] = "09:00" });

        Assert.Contains("/ScheduleTypes/ReadCsvCalendarFile", page);
        Assert.Contains("action=\"/ScheduleTypes/ExportCalendarToCsv\"", page);
        Assert.Equal(3, dates.Split(';').Length);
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

        var saved = await _browser.PostAsync(url, url, new() { ["Id"] = "0", ["Name"] = $"key-{Guid.NewGuid():N}", [keyField] = "not-a-key" });

        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        Assert.Contains($"field-validation-error\" data-valmsg-for=\"{keyField}\"", await saved.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SettingsPageShowsTheValueItsControlStored()
    {
        await _browser.AdminAsync();
        var limit = Random.Shared.Next(100, 10000).ToString();

        Assert.True((await _browser.SendAsync(HttpMethod.Get, "/Settings/UpdateCsvExportRecordsLimit?limit=" + limit)).IsSuccessStatusCode);

        Assert.Contains($"id=\"csvExportRecordsLimit\" value=\"{limit}\"", await _browser.ReadAsync("/Settings"));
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
}
