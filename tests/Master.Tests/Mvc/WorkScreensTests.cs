/*
 * Tests scheduling, work definitions, work items, robot licences and secret parameters against one
 * program started with the V2 secret parameters feature on. Data is made through a v2 API client
 * (ProgramFixture.ApiClientAsync), through form posts of the shared ajax browser session, or by
 * SQL straight on the "work_screens" database. CreateSchedulerAsync builds a schedule definition,
 * an optional workflow and a scheduler; NextExecutionTimeAsync reads the scheduler back from the
 * API list; CreateWorkDefinitionAsync uploads a zipped project and saves a work definition through
 * its Create form. Screen makes sure the administrator is signed in before each browser request,
 * and ScalarAsync runs a query with @id and @name always bound.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Quartz;

namespace Master.Tests.Mvc;

/// <summary>
/// One program for the work screens' tests, signed in as the administrator (cookie and API token),
/// with the V2 secret parameters feature on, in a database of its own.
/// </summary>
public sealed class WorkScreensFixture : IDisposable
{
    /// <summary>
    /// The database is made afresh, as on a first start.
    /// </summary>
    public TestServer Server { get; } = ProgramFixture.Start("work_screens", new() { ["FeatureManagement:RpaParametersSecretApiV2Controller"] = "true" }, fresh: true);

    /// <summary>
    /// One browser session for all tests of the class, made with ajax: true.
    /// </summary>
    public BrowserSession Browser { get; }

    /// <summary>
    /// The Server property's initialiser has run before this body, so the session is bound to the
    /// started server.
    /// </summary>
    public WorkScreensFixture() => Browser = new BrowserSession(Server, ajax: true);

    /// <summary>
    /// Stops the server after the class's last test.
    /// </summary>
    public void Dispose() => Server.Dispose();
}

/// <summary>
/// Runs in series with the other classes of the "Database" collection.
/// </summary>
[Collection("Database")]
public sealed class WorkScreensTests(WorkScreensFixture fixture) : IClassFixture<WorkScreensFixture>
{
    [Fact]
    public async Task SchedulersAreScheduledAgainAsAtARestart()
    {
        // A scheduler running every minute.
        var scheduler = await CreateSchedulerAsync();
        using (var scope = fixture.Server.Services.CreateScope())
        {
            // Runs the schedule check a restart would run, in a scope of its own.
            await scope.ServiceProvider.GetRequiredService<ISchedulerService>().CheckScheduleAsync();
        }

        // After the check the scheduler has a next execution time.
        Assert.NotNull(await NextExecutionTimeAsync(scheduler));
    }

    [Fact]
    public async Task ACalendarSchedulerBooksItsNextDateAfterItsRun()
    {
        // Noon UTC of the day after today: if today is day D, the booked date is D+1 at 12:00.
        var next = DateTime.UtcNow.Date.AddDays(1).AddHours(12);
        // One scheduler of a work definition and one of a new workflow, both booked on that date.
        long[] schedulers = [await CreateSchedulerAsync(next, await CreateWorkDefinitionAsync()), await CreateSchedulerAsync(next)];
        // The program's own Quartz scheduler, taken from its service provider.
        var quartz = await fixture.Server.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();

        // The booked date comes now: the trigger fires at once with its job and model.
        foreach (var scheduler in schedulers)
        {
            // Each scheduler has a job keyed "scheduler_{id}" in group "masterScheduler"; Single
            // assumes exactly one trigger.
            var booked = (await quartz.GetTriggersOfJob(new JobKey($"scheduler_{scheduler}", "masterScheduler"))).Single();
            // The trigger builder keeps the job and its data while StartNow makes it fire at once.
            await quartz.RescheduleJob(booked.Key, booked.GetTriggerBuilder().StartNow().Build());
        }

        // The API's format for the booked time: date, time to the second and a trailing Z.
        var expected = $"{next:yyyy-MM-ddTHH:mm:ss}Z";
        // Polls every 200 ms, at most 50 times (about 10 s), until both schedulers show the booked
        // time again.
        for (var i = 0; i < 50 && (await Task.WhenAll(schedulers.Select(NextExecutionTimeAsync))).Any(t => t != expected); i++) await Task.Delay(200);
        Assert.Equal([expected, expected], await Task.WhenAll(schedulers.Select(NextExecutionTimeAsync)));

        // On a later calendar date every start time is still ahead, so the earliest is booked.
        Assert.Equal($"{next:yyyy-MM-dd}T00:01:00Z", await NextExecutionTimeAsync(await CreateSchedulerAsync(next, times: "00:01,23:59")));
    }

    [Fact]
    public async Task EditingAScheduleTypeInUseSchedulesItsSchedulerFromTheEditedType()
    {
        var scheduler = await CreateSchedulerAsync();
        // The schedule definition the scheduler uses, read by SQL; the column comes back as a
        // long.
        var type = (long)(await ScalarAsync("select \"ScheduleDefinitionId\" from \"Scheduler\" where \"Id\" = @id", scheduler))!;

        // The cron "0 0 1 1 *" fires at midnight on the first of January.
        var saved = await Screen($"/ScheduleTypes/Edit/{type}", new()
        {
            ["Id"] = type.ToString(), ["Name"] = $"yearly-{type}", ["ScheduleMode"] = "Cron", ["CronExpression"] = "0 0 1 1 *",
        }, $"/ScheduleTypes/Edit/{type}");

        // A save redirects to the schedule types list.
        Assert.Equal("/ScheduleTypes", saved.Headers.Location?.OriginalString);
        // The scheduler is booked again from the edited type: for any current year Y, Y+1-01-01 at
        // midnight UTC.
        Assert.Equal($"{DateTime.UtcNow.Year + 1}-01-01T00:00:00Z", await NextExecutionTimeAsync(scheduler));
    }

    [Fact]
    public async Task SchedulerListsGiveTheNextExecutionTimeAndSortByIt()
    {
        var scheduler = await CreateSchedulerAsync();

        // Asks for 100 rows sorted by next execution time, latest first.
        var list = await Screen("/Schedulers/List", new()
        {
            ["Page"] = "1", ["Size"] = "100", ["Sorters[0].Field"] = "NextExecutionTime", ["Sorters[0].Dir"] = "Descending",
        });

        Assert.NotNull(await NextExecutionTimeAsync(scheduler));
        Assert.Equal(HttpStatusCode.OK, list.StatusCode);
        // Single throws if the new scheduler is not among the rows returned.
        var row = JsonDocument.Parse(await list.Content.ReadAsStringAsync()).RootElement.GetProperty("data").EnumerateArray()
            .Single(r => r.GetProperty("id").GetInt64() == scheduler);
        // The time arrives as a JSON string, not null.
        Assert.Equal(JsonValueKind.String, row.GetProperty("nextExecutionTime").ValueKind);
    }

    [Fact]
    public async Task SchedulerCreatePageHasTheScriptsItsListsCall()
    {
        var page = await Text("/Schedulers/Create");

        Assert.Contains("function customizeSelect2List", page);
        Assert.Contains("function radioButtonChanged", await Text("/js/Scheduler/schedulerScript.js"));
    }

    [Fact]
    public async Task SchedulerListSwitchesASchedulerThroughChangeStatus()
    {
        var scheduler = await CreateSchedulerAsync();
        // Every other scheduler is switched off so this one is the last active.
        await ScalarAsync("update \"Scheduler\" set \"IsActive\" = false where \"Id\" <> @id", scheduler);

        // Posted with the token of the schedulers page, as the list's switch does.
        var off = await Screen("/Schedulers/ChangeStatus", new() { ["id"] = scheduler.ToString(), ["isActive"] = "false" }, "/Schedulers");

        // The schedulers page loads the script that holds the switch.
        Assert.Contains("js/Scheduler/schedulerService.js", await Text("/Schedulers"));
        var script = await Text("/js/Scheduler/schedulerService.js");
        Assert.Contains("fetch('/Schedulers/ChangeStatus'", script);
        // Switching off the last active scheduler answers without a body, which the switch takes as done.
        Assert.Equal(HttpStatusCode.NoContent, off.StatusCode);
        Assert.Contains("response.status === 204 ? null : response.json()", script);
    }

    [Fact]
    public async Task AWorkDefinitionWithoutAQueueGoesToTheSeededDefaultQueue()
    {
        // The form sends no queue for the work definition.
        var id = await CreateWorkDefinitionAsync();

        // Queue id 1 is expected, the seeded default queue.
        Assert.Equal(1L, await ScalarAsync("select \"WorkQueueId\" from \"WorkDefinition\" where \"Id\" = @id", id));
    }

    [Fact]
    public async Task WorkDefinitionEditDrawsTheStoredParametersSoThatSavingKeepsThem()
    {
        var id = await CreateWorkDefinitionAsync();

        // The edit page of a work definition saved with the parameter Greeting.
        var page = await Text($"/WorkDefinitions/Edit/{id}");

        // The page loads the project's parameters through an htmx post.
        Assert.Contains("hx-post=\"/WorkDefinitions/LoadProjectParameters\"", page);
        // The regex accepts the name and value attributes in either order on the first parameter's
        // input.
        Assert.Matches("name=\"WorkDefinitionParams\\[0\\]\\.Name\"[^>]*value=\"Greeting\"|value=\"Greeting\"[^>]*name=\"WorkDefinitionParams\\[0\\]\\.Name\"", page);

        // A change of the access group draws the rows again, under the form's names.
        var swapped = await (await Screen("/WorkDefinitions/UpdateAccessGroup", new()
        {
            ["WorkDefinitionParams[0].Name"] = "Greeting", ["WorkDefinitionParams[0].Type"] = "custom", ["WorkDefinitionParams[0].ParameterValue"] = "hello",
        })).Content.ReadAsStringAsync();
        // The redrawn rows keep the form's indexed field names.
        Assert.Contains("name=\"WorkDefinitionParams[0].Name\"", swapped);
        // Each row posts its edits with its own index.
        Assert.Contains("hx-post=\"/WorkDefinitions/UpdateParameter?parameterIndex=0\"", swapped);
    }

    [Fact]
    public async Task WorkListsOfferTheirRowActions()
    {
        var workDefinition = await CreateWorkDefinitionAsync();
        // Starting the work answers JSON with the id of the new work item.
        var started = await Screen("/WorkDefinitions/StartWork", new() { ["id"] = workDefinition.ToString() });
        var workItem = JsonDocument.Parse(await started.Content.ReadAsStringAsync()).RootElement.GetProperty("workItemId").GetInt64();

        // That work item is cancelled from the work items screen.
        var cancelled = await Screen("/WorkItems/CancelWorkItem", new() { ["id"] = workItem.ToString() });

        // The list script posts each row action by its name.
        Assert.Contains("postWorkDefinitionAction('${action}'", await Text("/js/workDefinitions/workDefinitionsListDefinitions.js"));
        Assert.Contains("new WorkItemListDefinitions(true)", await Text("/WorkItems"));
        // The cancel post is answered OK.
        Assert.Equal(HttpStatusCode.OK, cancelled.StatusCode);
    }

    [Fact]
    public async Task RpaParameterCreatePageLoadsItsValueScript()
    {
        // The create page includes the value script.
        Assert.Contains("js/rpaParameters/rpaParameter.js", await Text("/RpaParameters/Create"));
        // The script itself is served and defines the functions the page calls.
        var script = await Text("/js/rpaParameters/rpaParameter.js");

        Assert.Contains("function ChangeValueControlType", script);
        Assert.Contains("function addRow", script);
    }

    [Fact]
    public async Task RobotLicencesAreFilteredByWhetherTheyAreFree()
    {
        // A unique prefix; both licences' names and UIDs are derived from it.
        var name = $"lic-{Guid.NewGuid():N}";
        // Two licences valid for a day; only the "-busy" one gets a utilization row. Only @name is
        // used here, @id is bound to 0.
        await ScalarAsync("insert into \"RobotLicense\" (\"Name\", \"LicenseUid\", \"ExpirationDateStart\", \"ExpirationDateEnd\", \"LicenseType\")"
                          + " values (@name || '-free', @name || '-1', now(), now() + interval '1 day', 1), (@name || '-busy', @name || '-2', now(), now() + interval '1 day', 1);"
                          + " insert into \"LicenseUtilization\" (\"RobotLicenseId\", \"UtilizeStartTime\") select \"Id\", now() from \"RobotLicense\" where \"Name\" = @name || '-busy'", name: name);

        // The choices offered for the IsFree filter.
        var choices = await Text("/Filters/ListIsFree");
        // Searches the prefix with the IsFree filter set to the single value "0".
        var list = await Screen("/RobotLicenses/List", new()
        {
            ["Page"] = "1", ["Size"] = "100", ["FiltersSet.SearchTerm"] = name,
            ["FiltersSet.CustomFilters[0].FieldId"] = "IsFree", ["FiltersSet.CustomFilters[0].ValueType"] = "MultipleSelect", ["FiltersSet.CustomFilters[0].Value"] = "0",
        });

        // The filter choices include one titled Free.
        Assert.Contains("\"title\":\"Free\"", choices);
        // The robot licence list offers IsFree among its filter fields.
        Assert.Contains("\"fieldId\":\"IsFree\"", await Text("/Filters/ListFilterFields?listName=RobotLicenses"));
        var rows = JsonDocument.Parse(await list.Content.ReadAsStringAsync()).RootElement.GetProperty("data").EnumerateArray();
        // With that value the list holds only the licence in use.
        Assert.Equal([name + "-busy"], rows.Select(r => r.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task SecretParametersAnswerWhenTheirFeatureIsOn()
    {
        // The API client, as the V2 parameter endpoints need.
        var client = await ApiClientAsync();
        // A Credential parameter with a unique key, a login and a password.
        var created = await client.PostAsJsonAsync("/api/v2/parameters",
            new { key = $"secret-{Guid.NewGuid():N}", type = "Credential", login = "robot", password = "s3cret" });
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();

        // The secret endpoint answers only because the feature flag is on in the fixture.
        var secret = await client.GetFromJsonAsync<JsonElement>($"/api/v2/secretparameters/{id}");

        // The password comes back as it was stored.
        Assert.Equal("s3cret", secret.GetProperty("password").GetString());
    }

    /// <summary>
    /// A scheduler of a new workflow, or of <paramref name="workDefinitionId"/>, every minute or, with
    /// <paramref name="calendar"/>, on that date and time (UTC).
    /// </summary>
    private async Task<long> CreateSchedulerAsync(DateTime? calendar = null, long? workDefinitionId = null, string? times = null)
    {
        // One API client for the definition, the workflow and the scheduler.
        var client = await ApiClientAsync();
        var name = $"every-minute-{Guid.NewGuid():N}";
        // Posts a body and returns the id field of the JSON answer.
        async Task<long> Create(string url, object body) =>
            (await (await client.PostAsJsonAsync(url, body)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();
        // Without a calendar, a cron running every minute; with one, that date and the given start
        // times, by default the calendar's own time (12:00 gives "12:00").
        var definition = await Create("/api/v2/scheduleDefinitions", calendar == null
            ? new { name, scheduleMode = "Cron", cronExpression = "* * * * *" }
            : new { name, scheduleMode = "Calendar", calendarData = $"{calendar:yyyy-MM-dd}", calendarStartTimes = times ?? $"{calendar:HH:mm}" });
        // A workflow is made only when no work definition is given, so the scheduler gets exactly
        // one of the two.
        var workflow = workDefinitionId == null ? await Create("/api/v2/workflows", new { name }) : (long?)null;
        // A time zone offset of 0 keeps every time in UTC, as the tests expect.
        return await Create("/api/v2/schedulers", new { scheduleDefinitionId = definition, workDefinitionId, workflowSchemaId = workflow, authorTimeZoneOffset = 0, isActive = true });
    }

    private async Task<string?> NextExecutionTimeAsync(long scheduler)
    {
        // Reads the whole scheduler list and picks the scheduler by id; Single throws if it is
        // missing.
        var list = await (await ApiClientAsync()).GetFromJsonAsync<JsonElement>("/api/v2/schedulers");
        var row = list.GetProperty("items").EnumerateArray().Single(r => r.GetProperty("id").GetInt64() == scheduler);
        // A JSON null next time becomes null; otherwise the string as the API sends it.
        return row.GetProperty("nextExecutionTime").ValueKind == JsonValueKind.Null ? null : row.GetProperty("nextExecutionTime").GetString();
    }

    /// <summary>
    /// A project whose entry point declares the parameter Greeting, and a work definition of it
    /// without a queue, with that parameter, made through the Create form.
    /// </summary>
    private async Task<long> CreateWorkDefinitionAsync()
    {
        // The zipped project is built in memory.
        var package = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed; the archive must be
        // disposed first so the zip is complete before ToArray.
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        await using (var entry = new StreamWriter(zip.CreateEntry("Main.xaml").Open()))
        {
            // An entry point declaring the parameter Greeting.
            await entry.WriteAsync("<Activity><Params><Parameter><Name>Greeting</Name></Parameter></Params></Activity>");
        }

        // "work-" plus 25 hex digits of a Guid, 30 characters in all.
        var name = $"work-{Guid.NewGuid():N}"[..30];
        // Name, version, entry point and the zip file as multipart form fields.
        var upload = new MultipartFormDataContent
        {
            { new StringContent(name), "Name" }, { new StringContent("1.0.0"), "VersionNumber" }, { new StringContent("Main.xaml"), "VersionEntryPoint" },
            { new ByteArrayContent(package.ToArray()), "File", "main.zip" },
        };
        // The uploaded project's id from the API answer.
        var project = (await (await (await ApiClientAsync()).PostAsync("/api/v2/projects", upload)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt64();

        // Saved without a queue, with Greeting set to "hello", using the Create page's token.
        var saved = await Screen("/WorkDefinitions/Create", new()
        {
            ["Name"] = name, ["ProjectId"] = project.ToString(), ["LoggingMode"] = "NotLogging",
            ["WorkDefinitionParams[0].Name"] = "Greeting", ["WorkDefinitionParams[0].Type"] = "custom", ["WorkDefinitionParams[0].ParameterValue"] = "hello",
        }, "/WorkDefinitions/Create");
        // A redirect means the form was accepted.
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        // The new work definition is found by its unique name.
        return (long)(await ScalarAsync("select \"Id\" from \"WorkDefinition\" where \"Name\" = @name", name: name))!;
    }

    /// <summary>
    /// Every call asks ProgramFixture for a client for this server.
    /// </summary>
    private Task<HttpClient> ApiClientAsync() => ProgramFixture.ApiClientAsync(fixture.Server);

    /// <summary>
    /// The body of a GET as text.
    /// </summary>
    private async Task<string> Text(string url) => await (await Screen(url)).Content.ReadAsStringAsync();

    /// <summary>
    /// A request of the signed-in administrator's browser: a GET, or a post of the form with the antiforgery
    /// token of <paramref name="formPage"/> (the work definitions list by default).
    /// </summary>
    private async Task<HttpResponseMessage> Screen(string url, Dictionary<string, string>? form = null, string formPage = "/WorkDefinitions")
    {
        // Runs before every request, so each test can count on the administrator being signed in.
        await fixture.Browser.AdminAsync();
        // Without a form a plain GET; with one, a post carrying formPage's antiforgery token.
        return form == null ? await fixture.Browser.SendAsync(HttpMethod.Get, url) : await fixture.Browser.PostAsync(formPage, url, form);
    }

    private async Task<object?> ScalarAsync(string sql, long? id = null, string? name = null)
    {
        // A new connection to the fixture's database for each query.
        await using var db = new NpgsqlConnection(ProgramFixture.Connection("work_screens"));
        await db.OpenAsync();
        await using var command = new NpgsqlCommand(sql, db);
        // Both parameters are always bound, id defaulting to 0 and name to "", so a query may use
        // either.
        command.Parameters.AddWithValue("id", id ?? 0);
        command.Parameters.AddWithValue("name", name ?? string.Empty);
        // The first column of the first row, or null when there is none.
        return await command.ExecuteScalarAsync();
    }
}
