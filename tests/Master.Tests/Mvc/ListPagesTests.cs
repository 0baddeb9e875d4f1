/*
 * Runs the web program in an in-memory TestServer and reads its pages, list actions, CSV exports,
 * filter endpoints and script files through a signed-in BrowserSession. Tests check both the
 * rendered markup and the JSON or CSV that comes back. Most tests first write rows straight into
 * the database through the registered MasterDbContext factory, with names carrying a fresh GUID
 * fragment. They then search or filter by that fragment, so rows left in the shared database by
 * other tests cannot match. List requests send form fields named after model binding paths (Page,
 * Size, Sorters[0].Field, FiltersSet.CustomFilters[0].Value) with a verification token from a page
 * of the same session. The menu test calls NavBar through reflection instead of HTTP, and the last
 * test signs in a limited user and checks that its requests change no stored state.
 */
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using EVVIVIO.Master.Infrastructure;
using EVVIVIO.Master.Infrastructure.Database;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Master.Extensions;
using Master.Models.Layout;
using Master.Pages.Layout;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Master.Tests.Startup;

namespace Master.Tests.Mvc;

/// <summary>
/// The list pages through the program's own host: the shared Index page of a controller without
/// its own view, and the page of rows its table loads from the List action.
/// </summary>
[Collection("Database")]
public sealed class ListPagesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own server, which Dispose
    /// shuts down. Each FeatureManagement key set to true turns on the named feature, whose screens
    /// some of the tests read.
    /// </summary>
    private readonly TestServer _server = ProgramFixture.Start("list_pages", new()
    {
        ["FeatureManagement:EventSubscriptions"] = "true",
        ["FeatureManagement:Idp"] = "true",
        ["FeatureManagement:UserGroupToAccessGroupPermissions"] = "true",
    });
    /// <summary>
    /// A cookie-keeping client for this server, used by every test; the last test opens further
    /// sessions for other users.
    /// </summary>
    private readonly BrowserSession _session;

    public ListPagesTests() => _session = new BrowserSession(_server);

    [Fact]
    public async Task WorkflowListLinksTheDesignerToCreateAndEditAWorkflow()
    {
        // Signs the session in as the administrator before any page is read.
        await _session.AdminAsync();

        // The list page gives both the markup checked here and the token for the List request
        // below.
        var page = await _session.ReadAsync("/WorkflowSchemas");

        // The list links to the designer's Edit page for a new workflow, and its row actions are
        // Edit and Delete.
        Assert.Contains("href=\"/WorkflowSchemas/Edit\"", page);
        Assert.Contains("{ actions: [\"Edit\",\"Delete\"],", page);

        // A row names its last status.
        var name = $"list-wf-{Guid.NewGuid():N}";
        // LastStatus is stored as Failure, and the List action is expected to return it as the
        // enum's name rather than its number.
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.Add(new WorkflowSchema { Name = name, ActivitySequence = "{}", LastStatus = EVVIVIO.Master.Workflows.Contracts.Models.WorkflowStatuses.Failure, CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        // Searching by the unique name narrows the result to this one row, which Single asserts.
        var list = await _session.ReadAsync("/WorkflowSchemas/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["FiltersSet.SearchTerm"] = name, ["__RequestVerificationToken"] = BrowserSession.TokenOf(page),
        });
        using var json = JsonDocument.Parse(list);
        Assert.Equal("Failure", json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("lastStatus").GetString());
    }

    [Fact]
    public async Task DataQueueListRowsOpenTheQueueItemsPage()
    {
        await _session.AdminAsync();

        // The data queues page builds its table with QueuesListDefinitions. The link from a row to
        // the queue items page is built in the shared layoutHelpers.js, so the test reads that
        // script rather than the page.
        Assert.Contains("new QueuesListDefinitions('queues'", await _session.ReadAsync("/Queues"));
        Assert.Contains("href=\"/QueueItems/Index/${", await _session.ReadAsync("/js/tabulator/helpers/layoutHelpers.js"));
    }

    [Fact]
    public async Task AccessGroupListRowsOpenTheirUserAndAgentGroupsPage()
    {
        await _session.AdminAsync();

        // Access group rows offer EditUserGroups besides Edit and Delete.
        Assert.Contains("{ actions: [\"Edit\",\"Delete\",\"EditUserGroups\"],", await _session.ReadAsync("/AccessGroups"));
    }

    [Fact]
    public async Task SignedInAdminSeesTheAgentsPageAndItsListGivesAPageOfRows()
    {
        // The agent is written before sign-in; its unique name is the search term below.
        var name = $"list-agent-{Guid.NewGuid():N}";
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.Add(new Agent { Name = name, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        await _session.AdminAsync();

        var page = await _session.ReadAsync("/Agents");
        // The page holds the table element and column definitions keyed by the list name agents.
        Assert.Contains("id=\"agents-table\"", page);
        Assert.Contains("var tabulatorColumnDefinitions = {\"agents\":", page);

        // Page 1 of size 5, newest first, searched by the unique name. That gives one row, so
        // last_page is 1.
        var list = await _session.ReadAsync("/Agents/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["Sorters[0].Field"] = "createdOn", ["Sorters[0].Dir"] = "Descending",
            ["FiltersSet.ListName"] = "agents", ["FiltersSet.SearchTerm"] = name, ["__RequestVerificationToken"] = BrowserSession.TokenOf(page),
        });
        using var json = JsonDocument.Parse(list);
        Assert.Equal(1, json.RootElement.GetProperty("last_page").GetInt32());
        // Agent rows nest their fields under an agent property, while workflow rows keep theirs at
        // the top level.
        Assert.Equal(name, json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("agent").GetProperty("name").GetString());

        // A saved FilterSet cookie of this page that does not read as JSON leaves the page its default filter.
        _session.SetCookie("CurrentPage", "/Agents");
        // CurrentPage names this page, so the FilterSet cookie is the one it would read. The only
        // change between the two loads is this malformed value, and the table must still render.
        _session.SetCookie("FilterSet", "{bad");
        Assert.Contains("id=\"agents-table\"", await _session.ReadAsync("/Agents"));
    }

    [Fact]
    public async Task TheAgentsListShowsWhetherAnAgentIsConnected()
    {
        await _session.AdminAsync();

        // The agents page loads agentActions.js, and the connection text lives in that script, so
        // both are read.
        Assert.Contains("js/agents/agentActions.js", await _session.ReadAsync("/Agents"));
        Assert.Contains("agent.isConnect ? 'Connected'", await _session.ReadAsync("/js/agents/agentActions.js"));
    }

    /// <summary>
    /// The header of an export is drawn from the list's row type, its values from the controller's
    /// delegates: for a known row of each list, the title of a column names the value in it.
    /// </summary>
    [Fact]
    public async Task EachExportWritesItsValuesUnderTheirTitles()
    {
        // Eight hex characters of a GUID mark every value, so each row can be found by search and
        // by Contains.
        var tag = Guid.NewGuid().ToString("N")[..8];
        // Filled in after saving, because the queue's id is generated by the database and the
        // queue items export needs it in its query.
        long dataQueueId;
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            var now = DateTime.UtcNow;
            var queue = new WorkQueue { Name = "wq-" + tag, Description = "wq-desc-" + tag, CreatedOn = now };
            var project = new RpaProject { Name = "pr-" + tag, CreatedOn = now };
            // The work item, the license utilization and, through the work item, the log all share
            // one project, queue and work definition, so several exports show the same names.
            var work = new WorkDefinition { Name = "wd-" + tag, Description = "wd-desc-" + tag, Project = project, WorkQueue = queue };
            var dataQueue = new DataQueue { Name = "dq-" + tag, Description = "dq-desc-" + tag, CreatedOn = now };
            var host = new Host { Name = "host-" + tag, Description = "host-desc-" + tag, Key = Guid.NewGuid(), CreatedOn = now, Version = "1.2" };
            var agent = new Agent { Name = "agent-" + tag, Host = host, Key = Guid.NewGuid(), CreatedOn = now };
            var license = new RobotLicense { Name = "lic-" + tag, LicenseUid = "uid-" + tag, ExpirationDateStart = now, ExpirationDateEnd = now };
            var workItem = new WorkItem { WorkDefinition = work, WorkQueue = queue, Agent = agent, AgentVersion = "ver-" + tag, CreationTime = now };
            var workflow = new WorkflowSchema { Name = "wf-" + tag, Description = "wf-desc-" + tag, ActivitySequence = "[]", CreatedOn = now };
            var history = new WorkflowHistory { Id = Guid.NewGuid(), WorkflowSchema = workflow, StartTime = now, Comment = "wh-comment-" + tag };
            // Adding these entities also tracks everything reachable from them. The queue,
            // project, data queue, license, workflow and history are saved through the navigations
            // of these rows.
            db.AddRange(host, agent, workItem,
                new RpaProjectTemplate { Name = "tpl-" + tag, CreatedBy = "author-" + tag, TemplateType = default, CreatedOn = now },
                new DataQueueItem { Queue = dataQueue, Reference = "ref-" + tag, Comment = "comment-" + tag, CreationTime = now },
                new MasterAppUser { UserName = "user-" + tag, Email = "mail-" + tag + "@example.org" },
                new UserStatusHistory { UserId = "u-" + tag, UserName = "hist-" + tag, ActionTime = now, IsEnabled = true, Comment = "hist-comment-" + tag },
                new AuditLogLine { User = "audit-" + tag, Section = "section-" + tag, ActionTime = now, Comment = "audit-comment-" + tag },
                new AccessGroup { Name = "ag-" + tag, Description = "ag-desc-" + tag, CreatedOn = now },
                new Dependency { Name = "dep-" + tag, Description = "dep-desc-" + tag, FileType = "Zip", CreatedOn = now },
                new EFNugetDependency { Name = "nuget-" + tag, Description = "nuget-desc-" + tag, CreatedOn = now },
                new EventSubscription { Name = "es-" + tag, Description = "es-desc-" + tag, Author = "es-author-" + tag, IsActive = true, CreatedOn = now },
                new IdpProcess { Name = "idp-" + tag, Template = new IdpTemplate { Name = "idpt-" + tag, Description = "idpt-desc-" + tag, CreatedOn = now }, CreatedOn = now },
                new LicenseUtilization { RobotLicense = license, WorkDefinition = work, LicenseRequester = "agent-" + tag, UtilizeStartTime = now },
                new MailAccountSettings { Name = "mail-" + tag, Description = "mail-desc-" + tag, CreatedOn = now },
                new RpaParameter { Key = "key-" + tag, Description = "par-desc-" + tag, Value = "val-" + tag, CreatedOn = now },
                new MasterAppRole("role-" + tag) { NormalizedName = "ROLE-" + tag },
                new ScheduleDefinition { Name = "sd-" + tag, ScheduleMode = ScheduleMode.Cron, CronExpression = "0 0 * * *", CalendarStartTimes = "", CreatedOn = now },
                new UserGroup { Name = "ug-" + tag, Description = "ug-desc-" + tag },
                new WorkflowLog { WorkflowInstance = history, ActivityId = Guid.NewGuid(), ActivityName = "act-" + tag, StartTime = now, Comment = "wl-comment-" + tag },
                new WorkItemLog { WorkItem = workItem, Time = now, Message = "log-" + tag });
            await db.SaveChangesAsync();
            dataQueueId = dataQueue.Id;
        }
        await _session.AdminAsync();
        // One token from the agents page serves every export request of this session.
        var token = BrowserSession.TokenOf(await _session.ReadAsync("/Agents"));

        // Each entry gives an export path, the list name sent with it, and, for some columns, the
        // title and the exact text expected under it. For example, a work queue with no access
        // group shows an empty AccessGroup cell, and an enabled history row shows Active.
        var exports = new (string Path, string ListName, Dictionary<string, string> Values)[]
        {
            ("/Hosts/ExportToCsv", "hosts", new() { ["Host"] = "host-" + tag, ["Description"] = "host-desc-" + tag, ["Version"] = "1.2" }),
            ("/WorkQueues/ExportToCsv", "workQueues", new() { ["WorkQueueName"] = "wq-" + tag, ["WorkQueueDescription"] = "wq-desc-" + tag, ["AccessGroup"] = "" }),
            ("/ProjectTemplates/ExportToCsv", "projectTemplates", new() { ["Name"] = "tpl-" + tag, ["Author"] = "author-" + tag }),
            ("/RobotLicenses/ExportToCsv?showAllLicenses=true", "robotLicenses", new() { ["LicenseUID"] = "uid-" + tag, ["Name"] = "lic-" + tag }),
            ("/WorkDefinitions/ExportToCsv", "workDefinitions", new() { ["Name"] = "wd-" + tag, ["Description"] = "wd-desc-" + tag, ["Project"] = "pr-" + tag, ["Queue"] = "wq-" + tag }),
            ("/WorkItems/ExportToCsv", "workItems", new() { ["WorkDefinition"] = "wd-" + tag, ["Queue"] = "wq-" + tag, ["AgentVersion"] = "ver-" + tag }),
            ($"/QueueItems/ExportToCsv?dataQueueId={dataQueueId}", "queueItems", new() { ["Reference"] = "ref-" + tag, ["Comment"] = "comment-" + tag }),
            ("/HostFacades/ExportToCsv", "hostFacades", new() { ["Host"] = "host-" + tag, ["Agents"] = "agent-" + tag, ["Version"] = "1.2" }),
            ("/Agents/ExportToCsv", "agents", new() { ["Agent"] = "agent-" + tag, ["Host"] = "host-" + tag }),
            ("/Admin/ExportToCsv", "admin", new() { ["Name"] = "user-" + tag, ["Email"] = "mail-" + tag + "@example.org" }),
            ("/AdminHistory/ExportToCsv", "adminHistory", new() { ["Name"] = "hist-" + tag, ["Status"] = "Active", ["Comment"] = "hist-comment-" + tag }),
            ("/Audit/ExportToCsv", "audit", new() { ["User"] = "audit-" + tag, ["Section"] = "section-" + tag, ["Comment"] = "audit-comment-" + tag }),
            ("/AccessGroups/ExportToCsv", "accessGroups", new() { ["Name"] = "ag-" + tag, ["Description"] = "ag-desc-" + tag }),
            ("/Dependencies/ExportToCsv", "dependencies", new() { ["Name"] = "dep-" + tag, ["FileType"] = "Zip" }),
            ("/NugetDependencies/ExportToCsv", "nugetDependencies", new() { ["Name"] = "nuget-" + tag, ["Description"] = "nuget-desc-" + tag }),
            ("/EventSubscriptions/ExportToCsv", "eventSubscriptions", new() { ["Name"] = "es-" + tag, ["Author"] = "es-author-" + tag, ["IsActive"] = "True" }),
            ("/IdpProcesses/ExportToCsv", "idpProcesses", new() { ["Name"] = "idp-" + tag, ["TotalFilesCount"] = "0" }),
            ("/IdpTemplates/ExportToCsv", "idpTemplates", new() { ["Name"] = "idpt-" + tag, ["Description"] = "idpt-desc-" + tag }),
            ("/LicenseUtilization/ExportToCsv", "licenseUtilization", new() { ["LicenseUID"] = "uid-" + tag, ["LicenseRequester"] = "agent-" + tag, ["WorkDefentionName"] = "wd-" + tag }),
            ("/MailAccounts/ExportToCsv", "mailAccounts", new() { ["Name"] = "mail-" + tag, ["Description"] = "mail-desc-" + tag }),
            ("/Queues/ExportToCsv", "queues", new() { ["Name"] = "dq-" + tag, ["Description"] = "dq-desc-" + tag }),
            ("/RpaParameters/ExportToCsv", "rpaParameters", new() { ["Key"] = "key-" + tag, ["Description"] = "par-desc-" + tag, ["Value"] = "val-" + tag }),
            ("/Roles/ExportToCsv", "roles", new() { ["Name"] = "role-" + tag, ["NormalizedName"] = "ROLE-" + tag }),
            ("/ScheduleTypes/ExportToCsv", "scheduleTypes", new() { ["Name"] = "sd-" + tag, ["ScheduleMode"] = "Cron" }),
            ("/UserGroupFacades/ExportToCsv", "userGroupFacades", new() { ["Name"] = "ug-" + tag, ["Description"] = "ug-desc-" + tag, ["IsActiveDirectoryGroup"] = "False" }),
            ("/WorkflowSchemas/ExportToCsv", "workflowSchemas", new() { ["Name"] = "wf-" + tag, ["Description"] = "wf-desc-" + tag }),
            ("/WorkflowHistories/ExportToCsv", "workflowHistories", new() { ["WorkflowName"] = "wf-" + tag, ["Message"] = "wh-comment-" + tag }),
            ("/WorkflowLogs/ExportToCsv", "workflowLogs", new() { ["WorkflowName"] = "wf-" + tag, ["ActivityName"] = "act-" + tag, ["Comment"] = "wl-comment-" + tag }),
            ("/WorkItemLogs/ExportToCsv", "workItemLogs", new() { ["Message"] = "log-" + tag, ["WorkDefinition"] = "wd-" + tag, ["Project"] = "pr-" + tag, ["Agent"] = "agent-" + tag }),
        };
        foreach (var (path, listName, values) in exports)
        {
            // The response is split into non-empty, trimmed lines; the tag as search term narrows
            // the export to rows that match it.
            var lines = (await _session.ReadAsync(path, new()
            {
                ["FiltersSet.ListName"] = listName, ["FiltersSet.SearchTerm"] = tag, ["__RequestVerificationToken"] = token,
            })).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // The first line is the header, split on semicolons. A leading byte order mark is
            // stripped so that the first title compares equal.
            var header = lines[0].TrimStart('\uFEFF').Split(';');
            // The row is the single line with a field containing the tag. SingleOrDefault throws
            // if two lines match, and a null result, when none matches, is reported with the whole
            // export.
            var row = lines.Select(l => l.Split(';')).SingleOrDefault(r => r.Any(v => v.Contains(tag)));
            Assert.True(row != null, $"{path}: {string.Join(" / ", lines)}");
            // Equal counts mean the values line up with the titles, so a title's index in the
            // header picks its value in the row.
            Assert.True(header.Length == row.Length, $"{path}: {header.Length} titles, {row.Length} values");
            foreach (var (title, value) in values)
            {
                // For /Hosts, the title Version is found in the header, and the field at that
                // index must read 1.2. A title missing from the header gives index -1, and the
                // lookup throws and fails the test.
                Assert.True(value == row[Array.IndexOf(header, title)], $"{path}: {title} in {lines[0]} / {string.Join(";", row)}");
            }
        }
    }

    [Fact]
    public async Task AStoredFilterSetGivesTheAgentsListItsRows()
    {
        // The agent on the host ends in -on and the agent without a host ends in -off. Both match
        // the search term, so only the host condition can tell them apart.
        var name = $"filter-host-{Guid.NewGuid():N}";
        var host = new Host { Name = name, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.Add(host);
            db.Add(new Agent { Name = $"{name}-on", Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow, Host = host });
            db.Add(new Agent { Name = $"{name}-off", Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        await _session.AdminAsync();

        // The filter panel stores the set as the form of Filters/Update, then reads it back by its id.
        var id = await _session.ReadAsync("/Filters/Update", new()
        {
            ["FilterSet.Name"] = name, ["FilterSet.ListName"] = "Agents", ["FilterSet.SearchTerm"] = name,
            ["FilterSet.CustomFilters[0].FieldId"] = "Host", ["FilterSet.CustomFilters[0].ValueType"] = "List",
            ["FilterSet.CustomFilters[0].FilterElement"] = "Host", ["FilterSet.CustomFilters[0].Value"] = host.Id.ToString(),
        });
        // The body of Filters/Update is taken as the new set's id and passed back to
        // GetStoredFilterById. The stored set's search term and single condition are then copied
        // into the List form.
        using var stored = JsonDocument.Parse(await _session.ReadAsync($"/Filters/GetStoredFilterById?id={id}&listName=Agents"));
        var set = stored.RootElement.GetProperty("filterSet");
        var condition = set.GetProperty("customFilters").EnumerateArray().Single();

        // ValueType and FilterElement are read with ToString, which gives their text whether the
        // stored JSON holds a string or a number; GetString would throw on a number.
        var list = await _session.ReadAsync("/Agents/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["FiltersSet.ListName"] = "Agents", ["FiltersSet.SearchTerm"] = set.GetProperty("searchTerm").GetString()!,
            ["FiltersSet.CustomFilters[0].FieldId"] = condition.GetProperty("fieldId").GetString()!,
            ["FiltersSet.CustomFilters[0].ValueType"] = condition.GetProperty("valueType").ToString(),
            ["FiltersSet.CustomFilters[0].FilterElement"] = condition.GetProperty("filterElement").ToString(),
            ["FiltersSet.CustomFilters[0].Value"] = condition.GetProperty("value").GetString()!,
        });
        using var json = JsonDocument.Parse(list);
        // Only the agent on the chosen host is expected.
        Assert.Equal($"{name}-on", json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("agent").GetProperty("name").GetString());
    }

    /// <summary>
    /// The main menu's Agents entry (/AgentFacades) lists the agents; a condition on the host, as the
    /// filter panel sends it, keeps the agents of that host.
    /// </summary>
    [Fact]
    public async Task TheAgentsMenuEntryListsTheAgentsAndAHostFilterNarrowsThem()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        var host = new Host { Name = "host-" + tag, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.AddRange(host, new Agent { Name = "on-" + tag, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow, Host = host },
                new Agent { Name = "off-" + tag, Key = Guid.NewGuid(), CreatedOn = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        await _session.AdminAsync();
        var page = await _session.ReadAsync("/AgentFacades");
        // The menu's Agents entry opens /AgentFacades, whose table is keyed agentFacades.
        Assert.Contains("id=\"agentFacades-table\"", page);

        // Sends one list request searched by the tag, adds the given pairs as fields of the first
        // custom filter, and returns the agent names in response order.
        async Task<string[]> NamesAsync(params (string, string)[] filter)
        {
            var form = new Dictionary<string, string> { ["Page"] = "1", ["Size"] = "5", ["FiltersSet.SearchTerm"] = tag, ["__RequestVerificationToken"] = BrowserSession.TokenOf(page) };
            foreach (var (key, value) in filter) form["FiltersSet.CustomFilters[0]." + key] = value;
            using var json = JsonDocument.Parse(await _session.ReadAsync("/AgentFacades/List", form));
            return [.. json.RootElement.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("agent").GetProperty("name").GetString()!)];
        }

        // With no condition both agents come back, off- before on-; the host condition keeps only
        // the on- agent.
        Assert.Equal(["off-" + tag, "on-" + tag], await NamesAsync());
        Assert.Equal(["on-" + tag], await NamesAsync(("FieldId", "Host"), ("ValueType", "List"), ("FilterElement", "Host"), ("Value", host.Id.ToString())));
    }

    /// <summary>
    /// A condition of the filter panel with a choice of its lookup (an id, as Filters/List* give
    /// them) keeps the rows that hold it: of two rows, the one chosen.
    /// </summary>
    [Fact]
    public async Task AFilterByALookupValueGivesTheRowsThatHoldIt()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        var now = DateTime.UtcNow;
        var role = new MasterAppRole { Name = "role-" + tag, NormalizedName = "ROLE-" + tag.ToUpperInvariant() };
        var user = new MasterAppUser { UserName = "user-" + tag, NormalizedUserName = "USER-" + tag.ToUpperInvariant(), Email = tag + "@x", SecurityStamp = tag };
        var project = new RpaProject { Name = "pr-" + tag, CreatedOn = now };
        // Each work definition gets its own queue named like it, so the Work and WorkQueue
        // conditions each pick out one definition.
        WorkDefinition Work(string name) => new() { Name = name, Project = project, WorkQueue = new WorkQueue { Name = name, CreatedOn = now } };
        var (work, otherWork) = (Work("wd-" + tag), Work("wd2-" + tag));
        var (flow, otherFlow) = (new WorkflowSchema { Name = "wf-" + tag, CreatedOn = now }, new WorkflowSchema { Name = "wf2-" + tag, CreatedOn = now });
        // Each dependency gets its own tag and a version with its own author, all named like it,
        // so the tag and author ids tell the two dependencies apart.
        Dependency Dependency(string name) => new()
        {
            Name = name, CreatedOn = now, DependenciesTags = [new() { DependencyTag = new DependencyTag { Name = name } }],
            Versions = [new() { Version = "1.0.0", CreatedOn = now, DependencyVersionsAuthors = [new() { DependencyAuthor = new DependencyAuthor { Name = name } }] }],
        };
        var (dependency, otherDependency) = (Dependency("dep-" + tag), Dependency("dep2-" + tag));
        // Each license has one utilization, so both appear in the utilization list and a
        // RobotLicense condition keeps one.
        RobotLicense License(string name) => new() { Name = name, LicenseUid = name, Utilizations = [new() { UtilizeStartTime = now }] };
        var (license, otherLicense) = (License("lic-" + tag), License("lic2-" + tag));
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            // Only the first user is linked to the role, so a Roles condition keeps that one user.
            db.AddRange(role, user, new MasterAppUser { UserName = "user2-" + tag, NormalizedUserName = "USER2-" + tag.ToUpperInvariant(), SecurityStamp = tag });
            // The link row uses the ids as they are before SaveChangesAsync, so the role and user
            // must already carry them when built.
            db.Add(new IdentityUserRole<string> { UserId = user.Id, RoleId = role.Id });
            db.AddRange(work, otherWork, flow, otherFlow, dependency, otherDependency, license, otherLicense);
            await db.SaveChangesAsync();
        }

        await _session.AdminAsync();

        // A token from the hosts page serves all the list requests below.
        var token = BrowserSession.TokenOf(await _session.ReadAsync("/Hosts"));
        // Each row gives the list, the condition's field, value type and value (an id), the JSON
        // column to read, and the single value expected there, such as the license's UID for the
        // utilization list.
        var conditions = new (string List, string Field, string ValueType, string Value, string Column, string Name)[]
        {
            ("Admin", "Roles", "List", role.Id, "name", user.UserName),
            ("WorkDefinitions", "Work", "MultiEnum", work.Id.ToString(), "name", work.Name),
            ("WorkDefinitions", "WorkQueue", "MultiEnum", work.WorkQueueId.ToString()!, "name", work.Name),
            ("WorkflowSchemas", "Name", "MultiEnum", flow.Id.ToString(), "name", flow.Name),
            ("Dependencies", "AuthorsId", "TextArray", dependency.Versions.Single().DependencyVersionsAuthors.Single().DependencyAuthorId.ToString(), "name", dependency.Name),
            ("Dependencies", "TagsId", "TextArray", dependency.DependenciesTags.Single().DependencyTagId.ToString(), "name", dependency.Name),
            ("LicenseUtilization", "RobotLicense", "DateOrTime2", license.Id.ToString(), "licenseUID", license.LicenseUid),
        };
        foreach (var (list, field, valueType, value, column, name) in conditions)
        {
            // Size 100 puts up to 100 rows on one page, so a condition that lets other rows
            // through shows them here rather than on a later page.
            using var json = JsonDocument.Parse(await _session.ReadAsync($"/{list}/List", new()
            {
                ["Page"] = "1", ["Size"] = "100", ["FiltersSet.ListName"] = list, ["FiltersSet.CustomFilters[0].FieldId"] = field,
                ["FiltersSet.CustomFilters[0].ValueType"] = valueType, ["FiltersSet.CustomFilters[0].Value"] = value, ["__RequestVerificationToken"] = token,
            }));
            var rows = json.RootElement.GetProperty("data").EnumerateArray().Select(r => r.GetProperty(column).GetString()).ToList();
            // Comparing with the single expected name fails both on a missing row and on any extra
            // one; the message lists what came back.
            Assert.True(rows.SequenceEqual([name]), $"{list} {field}: {string.Join(", ", rows)}");
        }

        // The hosts' and the audit's text fields take the chosen title, which their lists match.
        Assert.Contains("/^(String|Text|TextArray|TextArrayWithAutoComplete)$/.test(type) && !/Id$/.test(field.fieldId)",
            await _session.ReadAsync("/js/tabulator/helpers/layoutHelpers.js"));
    }

    /// <summary>
    /// The CSV export of one user's status history (/AdminHistory?userId=) keeps the page's query.
    /// </summary>
    [Fact]
    public async Task TheHistoryOfOneUserExportsThatUsersRows()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.AddRange(new UserStatusHistory { UserId = "u-" + tag, UserName = "u-" + tag, ActionTime = DateTime.UtcNow, Comment = tag },
                new UserStatusHistory { UserId = "u2-" + tag, UserName = "u2-" + tag, ActionTime = DateTime.UtcNow, Comment = tag });
            await db.SaveChangesAsync();
        }

        await _session.AdminAsync();

        var page = await _session.ReadAsync($"/AdminHistory?userId=u-{tag}");
        // Takes the export form's action from the page, userId query included, and turns the
        // HTML-escaped &amp; back into &.
        var action = System.Text.RegularExpressions.Regex.Match(page, "action=\"([^\"]*ExportToCsv[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
        // Only the list name and the token are sent, so any restriction to one user must come from
        // the action's query.
        var csv = await _session.ReadAsync(action, new() { ["FiltersSet.ListName"] = "AdminHistory", ["__RequestVerificationToken"] = BrowserSession.TokenOf(page) });

        Assert.Contains("u-" + tag, csv);
        // The u2- row carries the same tag but belongs to another user, so its absence shows the
        // query was kept.
        Assert.DoesNotContain("u2-" + tag, csv);
    }

    /// <summary>
    /// The main menu holds the sections that the user's permissions open: the administrator's (the Admin role
    /// gets every permission) Agents, Schedulers, the event screens, and the profile entry; a role without
    /// AgentRead has no Agents entry.
    /// </summary>
    [Fact]
    public async Task MenuShowsTheSectionsThatTheRolesPermissionsOpen()
    {
        // A service scope is opened because UserManager is a scoped service.
        using var scope = _server.Services.CreateScope();
        // The seeded admin's permissions are taken from the user cache by the admin's id.
        var admin = await scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>().FindByNameAsync("admin");
        var permissions = (await scope.ServiceProvider.GetRequiredService<IMasterUserCacheService>().GetOrCreateAsync(admin!.Id)).UserRolesPermissionList;

        var menu = await MenuUrlsAsync(scope, permissions);

        Assert.Contains("/AgentFacades", menu);
        Assert.Contains("/Schedulers", menu);
        Assert.Contains("/EventSubscriptions", menu);
        Assert.Contains("/EventTypes", menu);
        Assert.Contains("/EventLogs", menu);
        // The profile entry is checked in the section rights directly, not among the menu URLs.
        Assert.True(new ClaimsPrincipal().GetNavBarSectionRights(permissions)[NavbarSections.UserProfile]);
        // Removing only AgentRead from the admin's permissions removes the Agents entry.
        Assert.DoesNotContain("/AgentFacades", await MenuUrlsAsync(scope, [.. permissions.Where(p => p != PermissionEnum.AgentRead)]));
    }

    /// <summary>The menu entries, with their sub-entries, that NavBar builds for the permissions.</summary>
    private static async Task<List<string>> MenuUrlsAsync(IServiceScope scope, List<PermissionEnum> permissions)
    {
        // NavBar's rights, feature manager and menu builder are non-public, so they are set and
        // called by reflection. If any of them is renamed, its lookup returns null and this helper
        // throws.
        var navBar = new NavBar();
        typeof(NavBar).GetField("Rights", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(navBar, new ClaimsPrincipal().GetNavBarSectionRights(permissions));
        typeof(NavBar).GetProperty("FeatureManager", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(navBar, scope.ServiceProvider.GetRequiredService<IFeatureManager>());
        // GetMenuItemsAsync takes no arguments; the returned object is cast to its Task type and
        // awaited.
        var items = await (Task<List<MenuItem>>)typeof(NavBar).GetMethod("GetMenuItemsAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(navBar, null)!;
        // Each top entry is listed before its sub-entries, and only the URLs are kept.
        return [.. items.SelectMany(i => i.SubMenuItems.Prepend(i)).Select(i => i.Url)];
    }

    [Fact]
    public async Task UsersPageShowsTheAdminSidebar()
    {
        await _session.AdminAsync();

        var page = await _session.ReadAsync("/Admin");

        // The users page carries the admin sidebar with links to Roles and Settings.
        Assert.Contains("class=\"admin-sidebar ", page);
        Assert.Contains("href=\"/Roles\" class=\"admin-sidebar-link", page);
        Assert.Contains("href=\"/Settings\" class=\"admin-sidebar-link", page);
    }

    /// <summary>
    /// The directory flag of the user groups list is filtered by yes or no, not by a group's name.
    /// </summary>
    [Fact]
    public async Task TheUserGroupsListIsFilteredByTheDirectoryFlag()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            // One group is marked as a directory group and the other is not; both carry the tag.
            db.AddRange(new UserGroup { Name = "ad-" + tag, IsActiveDirectoryGroup = true }, new UserGroup { Name = "local-" + tag });
            await db.SaveChangesAsync();
        }
        await _session.AdminAsync();

        // The UserGroups filter fields are read to find the flag's field, and the list is then
        // filtered with a Boolean condition set to true.
        using var fields = JsonDocument.Parse(await _session.ReadAsync("/Filters/ListCustomFilterFields?listName=UserGroups"));
        using var list = JsonDocument.Parse(await _session.ReadAsync("/UserGroups/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["FiltersSet.ListName"] = "UserGroups", ["FiltersSet.SearchTerm"] = tag,
            ["FiltersSet.CustomFilters[0].FieldId"] = "IsActiveDirectoryGroup", ["FiltersSet.CustomFilters[0].ValueType"] = "Boolean",
            ["FiltersSet.CustomFilters[0].Value"] = "true", ["__RequestVerificationToken"] = BrowserSession.TokenOf(await _session.ReadAsync("/UserGroups")),
        }));

        var flag = fields.RootElement.EnumerateArray().Single(f => f.GetProperty("fieldId").GetString() == "IsActiveDirectoryGroup");
        Assert.Equal(0, flag.GetProperty("filterElement").GetInt32());
        // Only the directory group comes back.
        Assert.Equal(["ad-" + tag], list.RootElement.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("name").GetString()));
    }

    /// <summary>
    /// A user who may look at events and IDP processes and change passwords from its own profile
    /// changes nothing beyond that: no event retried, no result of a process outside its access
    /// groups, no process status through a plain link, no other user's password, and no version of a
    /// project that its access group lets it read but not edit.
    /// </summary>
    [Fact]
    public async Task AUserWhoMayOnlyLookChangesNothingElse()
    {
        var tag = Guid.NewGuid().ToString("N")[..8];
        var now = DateTime.UtcNow;
        // The viewer role gets the four permissions below; the reader role gets only ProjectsGet,
        // and only through an access group.
        var role = new MasterAppRole { Name = "viewer-" + tag, NormalizedName = "VIEWER-" + tag.ToUpperInvariant() };
        // A completed queue item of a process whose template sits in an access group the viewer is
        // not given.
        var hidden = new IdpQueueItem { Guid = Guid.NewGuid(), Status = IdpQueueItemStatus.Complete, ResultJson = "{}", File = new IdpFile { FileName = "f" }, CreatedDate = now };
        var grouped = new IdpProcess
        {
            Name = "idp-g-" + tag, CreatedOn = now, QueueItems = [hidden],
            Template = new IdpTemplate { Name = "idpt-g-" + tag, CreatedOn = now, AccessGroup = new AccessGroup { Name = "ag-" + tag, CreatedOn = now } },
        };
        // A process with no access group; the test checks that a GET to SetStatus leaves it
        // unmodified.
        var open = new IdpProcess { Name = "idp-o-" + tag, CreatedOn = now, Template = new IdpTemplate { Name = "idpt-o-" + tag, CreatedOn = now } };
        // A failed event; a successful retry would move it out of Failed.
        var failed = new EventLog { SystemEventTypeName = "WorkStateChangedMessage", Status = EventStatus.Failed, CreatedOn = now };
        MasterAppUser viewer = new() { UserName = "viewer-" + tag }, other = new() { UserName = "other-" + tag };
        using (var scope = _server.Services.CreateScope())
        {
            var writer = scope.ServiceProvider.GetRequiredService<IUserWriteService>();
            // The users are created through the write service with a password so they can sign in.
            // Their ids are used below and must parse as GUIDs.
            foreach (var user in new[] { viewer, other }) Assert.True((await writer.CreateAsync(user, "Secret123!", false)).Succeeded);
        }
        var reader = new MasterAppRole { Name = "reader-" + tag, NormalizedName = "READER-" + tag.ToUpperInvariant() };
        var version = new RpaProjectVersion { Version = "1.0.0", FileId = Guid.NewGuid(), CreatedOn = now };
        var projectGroup = new AccessGroup { Name = "pg-" + tag, CreatedOn = now };
        // The viewer is the only member of this user group, which is how it gets the reader role
        // on the project's access group.
        var readers = new UserGroup { Name = "ug-" + tag, UserGroupUsers = [new() { UserId = Guid.Parse(viewer.Id) }] };
        await using (var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync())
        {
            db.AddRange(role, reader, grouped, open, failed, readers, new IdentityUserRole<string> { UserId = viewer.Id, RoleId = role.Id });
            db.AddRange(new[] { "ViewEvents", "AccessIdpProcessesView", "ActionIdpProcessesUpdate", "UpdateDataProtectionAdmin" }
                .Select(p => new IdentityRoleClaim<string> { RoleId = role.Id, ClaimType = "RolePermission", ClaimValue = p }));
            db.Add(new IdentityRoleClaim<string> { RoleId = reader.Id, ClaimType = "RolePermission", ClaimValue = "ProjectsGet" });
            db.Add(new RpaProject { Name = "pr-" + tag, CreatedOn = now, AccessGroup = projectGroup, ProjectVersions = [version] });
            // The reader role applies to the viewer only within the project's access group, where
            // it grants ProjectsGet and nothing that deletes a version.
            db.Add(new AccessGroupToUserGroup { AccessGroup = projectGroup, UserGroup = readers, RoleId = Guid.Parse(reader.Id) });
            await db.SaveChangesAsync();
        }
        var session = new BrowserSession(_server);
        // A successful sign-in answers with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await session.SignInAsync(viewer.UserName, "Secret123!")).StatusCode);
        session.SetCookie("UserEditPage", "Profile");

        // Apart from the queue item result, the responses to these attempts are not asserted; what
        // counts is the stored state read afterwards.
        await session.SendAsync(HttpMethod.Post, $"/EventLogs/Retry/{failed.Id}");
        var result = await (await session.SendAsync(HttpMethod.Get, $"/IdpProcesses/GetQueueItemResult?queueItemId={hidden.Guid}")).Content.ReadAsStringAsync();
        await session.SendAsync(HttpMethod.Get, $"/IdpProcesses/SetStatus?processId={open.Id}&newStatus=0");
        // The version delete is sent from a second session of the same user, created with ajax set
        // to true.
        var ajax = new BrowserSession(_server, ajax: true);
        Assert.Equal(HttpStatusCode.Redirect, (await ajax.SignInAsync(viewer.UserName, "Secret123!")).StatusCode);
        await ajax.SendAsync(HttpMethod.Get, $"/Projects/DeleteVersionAjax?projectVersionId={version.Id}&projectId={version.ProjectId}");
        // The viewer, holding UpdateDataProtectionAdmin, sends a password change for the other
        // user.
        await session.SendAsync(HttpMethod.Post, "/Admin/ChangePassword", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Id"] = other.Id, ["Password"] = "Changed123!", ["ConfirmPassword"] = "Changed123!",
        }));

        Assert.DoesNotContain("textElements", result);
        // A new context reads the state after all the requests have run.
        await using var check = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        Assert.Equal(EventStatus.Failed, (await check.Set<EventLog>().SingleAsync(l => l.Id == failed.Id)).Status);
        // ModifiedOn staying null shows that SetStatus left the open process untouched.
        Assert.Null((await check.Set<IdpProcess>().SingleAsync(p => p.Id == open.Id)).ModifiedOn);
        Assert.True(await check.Set<RpaProjectVersion>().AnyAsync(v => v.Id == version.Id));
        // The other user still signs in with the original password, so the change did not take
        // effect.
        Assert.Equal(HttpStatusCode.Redirect, (await new BrowserSession(_server).SignInAsync(other.UserName, "Secret123!")).StatusCode);
    }

    /// <summary>
    /// Shuts down the server started for this test instance.
    /// </summary>
    public void Dispose() => _server.Dispose();
}
