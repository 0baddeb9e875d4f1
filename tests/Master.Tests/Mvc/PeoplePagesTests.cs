/*
 * Drives the running program through a cookie-keeping browser session against a test server on a
 * fresh database, covering sign-in, forced password change, lockout, directory users, profiles,
 * roles, user groups and a few plain pages. PeoplePagesFixture starts one server for the whole
 * class and makes users through IUserWriteService; the tests either use those users or sign in as
 * the seeded administrator through AdminAsync. Results are checked by redirect target, status
 * code, page text, JSON list rows, or store state read through scoped services or a direct Npgsql
 * query. Users, roles and groups get random Guid-based names so tests sharing the database do not
 * collide.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Master.Tests.Startup;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The program as Program builds it, in a database of its own, for the sign-in and people screens.
/// </summary>
public sealed class PeoplePagesFixture : IDisposable
{
    /// <summary>
    /// Started once under the name "people" and shared by every test of the class, so data one test
    /// makes stays visible to the others.
    /// </summary>
    public TestServer Server { get; } = ProgramFixture.Start("people", fresh: true);

    /// <summary>A user made as the users screen makes one, with its id.</summary>
    public async Task<MasterAppUser> CreateUserAsync(string password, bool passwordChangeRequired = false, string? role = null)
    {
        // IUserWriteService is taken from a scope of its own, which is disposed when the method
        // returns.
        using var scope = Server.Services.CreateScope();
        // "u" plus the 32 hex digits of a new Guid, cut to 12 characters: "u" followed by the
        // first 11 digits.
        var user = new MasterAppUser { UserName = $"u{Guid.NewGuid():N}"[..12] };
        var writer = scope.ServiceProvider.GetRequiredService<IUserWriteService>();
        // A refused creation, such as a password the rules reject, fails the test here rather than
        // later.
        Assert.True((await writer.CreateAsync(user, password, passwordChangeRequired)).Succeeded);
        // The role must already exist; with a null role the user gets none.
        if (role != null) Assert.True((await writer.AddToRolesAsync(user.Id, [role])).Succeeded);
        return user;
    }

    /// <summary>
    /// Stops the shared server after the class's last test.
    /// </summary>
    public void Dispose() => Server.Dispose();
}

/// <summary>
/// xUnit runs the test classes of the "Database" collection one after another, never in parallel.
/// </summary>
[Collection("Database")]
public sealed class PeoplePagesTests(PeoplePagesFixture fixture) : IClassFixture<PeoplePagesFixture>
{
    /// <summary>
    /// Each call gives a fresh session; a redirect means the sign-in was accepted, since a refused
    /// sign-in answers OK with the form again.
    /// </summary>
    private async Task<BrowserSession> AdminAsync()
    {
        var session = new BrowserSession(fixture.Server);
        Assert.Equal(HttpStatusCode.Redirect, (await session.SignInAsync("admin", "Admin123!")).StatusCode);
        return session;
    }

    /// <summary>
    /// The null-forgiving operator assumes the user exists; an unknown name ends in a
    /// NullReferenceException.
    /// </summary>
    private async Task<string> IdOfAsync(string userName)
    {
        using var scope = fixture.Server.Services.CreateScope();
        return (await scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>().FindByNameAsync(userName))!.Id;
    }

    /// <summary>Switches the directory sign-in on through the directory settings screen, at the local port.</summary>
    private static async Task DirectoryOnAsync(BrowserSession admin, int port) =>
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ActiveDirectorySettings", "/ActiveDirectorySettings", new()
        {
            ["LdapEnabled"] = "true", ["LdapController"] = "127.0.0.1", ["LdapPort"] = port.ToString(), ["LdapDomain"] = DirectoryServer.Domain,
            ["LdapBindingId"] = DirectoryServer.BindingId, ["LdapBindingSecret"] = DirectoryServer.BindingSecret,
        })).StatusCode);

    /// <summary>A user made on the Create user screen, bound to the directory login <paramref name="name"/>.</summary>
    private static async Task CreateDirectoryUserAsync(BrowserSession admin, string name) =>
        Assert.Equal("/Admin", (await admin.PostAsync("/Admin/CreateUser", "/Admin/Create", new()
        {
            ["UserName"] = name, ["UserRoles"] = "Developer", ["Password"] = "Secret123!", ["ConfirmPassword"] = "Secret123!",
            ["ActiveDirectoryAuthentication"] = "true", ["ActiveDirectoryUserSid"] = Guid.NewGuid().ToString(), ["ActiveDirectoryUserName"] = name,
        })).Headers.Location?.OriginalString);

    /// <summary>What the inputs of a page send with its form, name to value; a box only when checked.</summary>
    private static Dictionary<string, string> InputsOf(string page)
    {
        // A browser-like form from the page's input tags; only <input> elements are read.
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(page, "<input [^>]*>"))
        {
            // Reads an attribute written as name="value" after a space, HTML-decoded; an attribute
            // without a quoted value, or in single quotes, counts as absent.
            string? Attribute(string name) => Regex.Match(input.Value, $" {name}=\"([^\"]*)\"") is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
            // An unchecked checkbox is left out as a browser would; a named input without a value
            // sends "", and for a repeated name TryAdd keeps the first value.
            if (Attribute("name") is { } name && (Attribute("type") != "checkbox" || Attribute("checked") != null)) fields.TryAdd(name, Attribute("value") ?? "");
        }

        return fields;
    }

    [Fact]
    public async Task UserToldToChangeThePasswordSetsANewOneAndGoesOn()
    {
        // The flag makes every page send the user to SetNewPassword until a new password is set.
        var user = await fixture.CreateUserAsync("Secret123!", passwordChangeRequired: true);
        var session = new BrowserSession(fixture.Server);
        await session.SignInAsync(user.UserName!, "Secret123!");

        // The session does not follow redirects, so the Location header is the answer to check.
        var sent = await session.SendAsync(HttpMethod.Get, "/Home/Privacy", null);
        Assert.Equal("/Identity/Account/SetNewPassword", sent.Headers.Location?.OriginalString);
        // The first argument is the page whose antiforgery token goes with the post; the second is
        // where the form is sent.
        var set = await session.PostAsync("/Identity/Account/SetNewPassword", "/Identity/Account/SetNewPassword",
            new() { ["Input.Password"] = "Secret456!", ["Input.ConfirmPassword"] = "Secret456!" });
        Assert.Equal(HttpStatusCode.Redirect, set.StatusCode);

        // The same page now answers OK, so setting the password cleared the flag.
        Assert.Equal(HttpStatusCode.OK, (await session.SendAsync(HttpMethod.Get, "/Home/Privacy", null)).StatusCode);
        // An ordinary change with the old password afterwards, sent back to its returnUrl.
        var changed = await session.PostAsync("/Identity/Account/ChangePassword", "/Identity/Account/ChangePassword?returnUrl=/Home/Privacy",
            new() { ["Input.OldPassword"] = "Secret456!", ["Input.Password"] = "Secret789!", ["Input.ConfirmPassword"] = "Secret789!" });
        Assert.Equal("/Home/Privacy", changed.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task TheFifthWrongPasswordLocksTheUserOutAndIsRecorded()
    {
        var user = await fixture.CreateUserAsync("Secret123!");
        var session = new BrowserSession(fixture.Server);
        // Each of the first four wrong tries answers OK with the sign-in form again.
        for (var i = 0; i < 4; i++)
        {
            Assert.Equal(HttpStatusCode.OK, (await session.SignInAsync(user.UserName!, "Wrong123!")).StatusCode);
        }

        // The fifth failure redirects to the lockout page.
        Assert.Equal("/Identity/Account/Lockout", (await session.SignInAsync(user.UserName!, "Wrong123!")).Headers.Location?.OriginalString);
        // Even the right password now ends at the lockout page, so the account itself is locked.
        Assert.Equal("/Identity/Account/Lockout", (await session.SignInAsync(user.UserName!, "Secret123!")).Headers.Location?.OriginalString);
        using var scope = fixture.Server.Services.CreateScope();
        // The admin history filtered by this user's id holds exactly one entry, the recorded
        // lockout.
        var history = await scope.ServiceProvider.GetRequiredService<IAdminHistoryListService>().ListAsync(null, [], 0, 10, user.Id);
        Assert.Single(history.Items);
        var admin = await AdminAsync();
        // The users list answers JSON; it is posted with the antiforgery token read from the
        // /Admin page and searches for this user alone.
        var list = await admin.ReadAsync("/Admin/List", new()
        {
            ["Page"] = "1", ["Size"] = "5", ["FiltersSet.ListName"] = "admin", ["FiltersSet.SearchTerm"] = user.UserName!,
            ["__RequestVerificationToken"] = BrowserSession.TokenOf(await admin.ReadAsync("/Admin")),
        });
        using var json = JsonDocument.Parse(list);
        // The single matching row carries the Locked status.
        Assert.Equal("Locked", json.RootElement.GetProperty("data").EnumerateArray().Single().GetProperty("status").GetString());
    }

    [Fact]
    public async Task ADirectoryUserIsLockedOutAtTheFifthWrongPasswordNotBeforeNorByItsLocalPassword()
    {
        // A local directory server with one account; disposing it at the end of the test stops it.
        using var directory = new DirectoryServer(("lucy", "Lucy123!"));
        var admin = await AdminAsync();
        // Points the directory settings at that server's port.
        await DirectoryOnAsync(admin, directory.Port);
        // The user also gets the local password Secret123!, used in the loop below.
        await CreateDirectoryUserAsync(admin, "lucy");
        // The directory password signs in and lands on the home page.
        Assert.Equal("/", (await new BrowserSession(fixture.Server).SignInAsync("lucy", "Lucy123!")).Headers.Location?.OriginalString);
        var session = new BrowserSession(fixture.Server);

        // Eight failures pass without a lock: the successful local sign-in after the fourth
        // restarts the count, so failures five to eight plus the one after the loop make five.
        for (var i = 0; i < 8; i++)
        {
            Assert.Equal(HttpStatusCode.OK, (await session.SignInAsync("lucy", "Wrong123!")).StatusCode);
            // After the fourth failure the user's right local password signs in: its failed directory try does not lock.
            if (i == 3) Assert.Equal("/", (await new BrowserSession(fixture.Server).SignInAsync("lucy", "Secret123!")).Headers.Location?.OriginalString);
        }

        // The fifth failure since that sign-in locks the account.
        Assert.Equal("/Identity/Account/Lockout", (await session.SignInAsync("lucy", "Wrong123!")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task RefusedDirectoryUserCreationShowsTheDirectoryForm()
    {
        var session = await AdminAsync();

        // A post carrying only an Email, with the token of the directory create page, is refused.
        var refused = await session.PostAsync("/Admin/CreateUser", "/Admin/CreateAD", new() { ["Email"] = "nobody@localhost" });

        // OK rather than a redirect means the form was shown again.
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        var page = await refused.Content.ReadAsStringAsync();
        // The page shown is the directory form (its action and its directory-user lookup), not the
        // plain create form.
        Assert.Contains("action=\"/Admin/CreateAD\"", page);
        Assert.Contains("GetADUsersJson", page);
    }

    [Fact]
    public async Task UserMadeOnTheUsersScreenIsLinkedToItsDirectoryAccount()
    {
        var session = await AdminAsync();
        var name = $"d{Guid.NewGuid():N}"[..12];

        // ActiveDirectoryAuthentication with a random SID binds the new user to a directory login
        // named like the user.
        var created = await session.PostAsync("/Admin/CreateUser", "/Admin/Create", new()
        {
            ["UserName"] = name, ["UserRoles"] = "Developer", ["Password"] = "Secret123!", ["ConfirmPassword"] = "Secret123!",
            ["ActiveDirectoryAuthentication"] = "true", ["ActiveDirectoryUserSid"] = Guid.NewGuid().ToString(), ["ActiveDirectoryUserName"] = name,
        });

        // A redirect to the users list means the user was made.
        Assert.Equal("/Admin", created.Headers.Location?.OriginalString);
        using var scope = fixture.Server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
        // Exactly one external login is stored, and its display name is the directory user name.
        Assert.Equal(name, Assert.Single(await users.GetLoginsAsync((await users.FindByNameAsync(name))!)).ProviderDisplayName);
    }

    [Fact]
    public async Task SavingADirectoryUsersEditPageWithANewRoleKeepsItsDirectoryLoginWithTheDirectoryOnOrOff()
    {
        var admin = await AdminAsync();
        // Port 389 with no directory server started: the setting only has to be switched on.
        await DirectoryOnAsync(admin, 389);
        var name = $"d{Guid.NewGuid():N}"[..12];
        await CreateDirectoryUserAsync(admin, name);
        var id = await IdOfAsync(name);

        // Reads the whole edit form so the post sends back everything the page carries, changing
        // only the role.
        var fields = InputsOf(await admin.ReadAsync($"/Admin/Edit/{id}"));
        fields["UserRoles"] = "Business analyst";
        // Sent as raw form content, since the fields, hidden ones included, come straight from the
        // page.
        var saved = await admin.SendAsync(HttpMethod.Post, $"/Admin/Edit/{id}", new FormUrlEncodedContent(fields));

        Assert.Equal("/Admin", saved.Headers.Location?.OriginalString);
        using var scope = fixture.Server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
        var user = (await users.FindByIdAsync(id))!;
        // The role list is replaced, not added to: only the new role remains.
        Assert.Equal(["Business analyst"], await users.GetRolesAsync(user));
        Assert.Equal(name, Assert.Single(await users.GetLoginsAsync(user)).ProviderDisplayName);
        // With the directory switched off the page carries the directory login unchanged.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ActiveDirectorySettings", "/ActiveDirectorySettings", new() { ["LdapEnabled"] = "false" })).StatusCode);
        // The page is read again after the switch so its fields reflect the directory being off.
        fields = InputsOf(await admin.ReadAsync($"/Admin/Edit/{id}"));
        fields["UserRoles"] = "Developer";
        Assert.Equal("/Admin", (await admin.SendAsync(HttpMethod.Post, $"/Admin/Edit/{id}", new FormUrlEncodedContent(fields))).Headers.Location?.OriginalString);
        // The directory login is still the single one after the second save.
        Assert.Equal(name, Assert.Single(await users.GetLoginsAsync(user)).ProviderDisplayName);
    }

    [Fact]
    public async Task SavingAnotherUsersProfileLeadsHome()
    {
        var session = await AdminAsync();
        var user = await fixture.CreateUserAsync("Secret123!");

        // The administrator saves another user's profile, with the profile page's token.
        var saved = await session.PostAsync($"/Admin/Profile/{user.Id}", "/Admin/Profile",
            new() { ["Id"] = user.Id, ["UserName"] = user.UserName!, ["Email"] = "profile@localhost" });

        // Saving someone else's profile leads to the home page.
        Assert.Equal("/", saved.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task SavingOwnProfileSignsOut()
    {
        // The Admin role lets the user reach the profile screen for its own record.
        var user = await fixture.CreateUserAsync("Secret123!", role: "Admin");
        var session = new BrowserSession(fixture.Server);
        Assert.Equal(HttpStatusCode.Redirect, (await session.SignInAsync(user.UserName!, "Secret123!")).StatusCode);

        var saved = await session.PostAsync($"/Admin/Profile/{user.Id}", "/Admin/Profile",
            new() { ["Id"] = user.Id, ["UserName"] = user.UserName!, ["Email"] = "own-profile@localhost" });

        // Saving one's own profile leads to the logout page instead.
        Assert.Equal("/Identity/Account/Logout", saved.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task RefusedRoleDeletionShowsWhoHoldsTheRole()
    {
        var session = await AdminAsync();
        var role = $"r{Guid.NewGuid():N}"[..12];
        // The role is made in a scope of its own, disposed before the user is given that role.
        using (var scope = fixture.Server.Services.CreateScope())
        {
            Assert.True((await scope.ServiceProvider.GetRequiredService<RoleManager<MasterAppRole>>().CreateAsync(new MasterAppRole(role))).Succeeded);
        }
        var user = await fixture.CreateUserAsync("Secret123!", role: role);
        using (var scope = fixture.Server.Services.CreateScope())
        {
            var id = (await scope.ServiceProvider.GetRequiredService<RoleManager<MasterAppRole>>().FindByNameAsync(role))!.Id;
            // An empty form with the delete page's own token asks to delete the role.
            var refused = await session.PostAsync($"/Roles/Delete/{id}", $"/Roles/Delete/{id}", []);

            // The refusal page names the user who holds the role.
            Assert.Contains(user.UserName!, await refused.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task RenamingARoleToATakenNameShowsTheErrorAndKeepsTheRole()
    {
        var session = await AdminAsync();
        var role = $"r{Guid.NewGuid():N}"[..12];
        // The scope stays open for the whole test because the role manager is used again after the
        // post.
        using var scope = fixture.Server.Services.CreateScope();
        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<MasterAppRole>>();
        Assert.True((await roles.CreateAsync(new MasterAppRole(role))).Succeeded);
        var id = (await roles.FindByNameAsync(role))!.Id;

        // "Developer" is an existing role name, so the rename is refused.
        var refused = await session.PostAsync($"/Roles/Edit/{id}", $"/Roles/Edit/{id}", new() { ["Role.Id"] = id, ["Role.Name"] = "Developer" });

        // OK rather than a redirect: the edit form is shown again with the error.
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        // The role is still found under its old name.
        Assert.NotNull(await roles.FindByNameAsync(role));
    }

    [Fact]
    public async Task AUserWithoutPermissionsPicksALanguageButGetsNoAgentScreenshot()
    {
        // A user made without a role, so it holds no permissions.
        var user = await fixture.CreateUserAsync("Secret123!");
        var session = new BrowserSession(fixture.Server);
        await session.SignInAsync(user.UserName!, "Secret123!");

        // The language form is posted with the token of the privacy page and sends the user back
        // to returnUrl.
        var language = await session.PostAsync("/Home/Privacy", "/Home/SetLanguage", new() { ["culture"] = "ru", ["returnUrl"] = "/" });
        var screenshot = await session.SendAsync(HttpMethod.Get, "/Agents/RequestAgentScreenshot?agentId=1");

        Assert.Equal("/", language.Headers.Location?.OriginalString);
        // Only the path is compared, so any query string on the redirect is ignored.
        Assert.Equal("/Identity/Account/AccessDenied", screenshot.Headers.Location?.AbsolutePath);
    }

    [Fact]
    public async Task UserGroupFormsOfferTheirUsers()
    {
        var session = await AdminAsync();
        var user = await fixture.CreateUserAsync("Secret123!");
        var name = $"g{Guid.NewGuid():N}"[..12];

        // The new user is named as the group's administrator.
        var created = await session.PostAsync("/UserGroups/Create", "/UserGroups/Create",
            new() { ["Name"] = name, ["Description"] = "group", ["UserGroupAdmins"] = user.Id });
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);

        // A direct query on the program's own connection string, outside the program's services.
        await using var db = new NpgsqlConnection(fixture.Server.Services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection"));
        await db.OpenAsync();
        // The join finds the group only if its administrator row was stored too.
        await using var query = new NpgsqlCommand("select g.\"Id\" from \"UserGroup\" g join \"UserGroupAdmin\" a on a.\"UserGroupId\" = g.\"Id\" where g.\"Name\" = @name", db);
        query.Parameters.AddWithValue("name", name);
        // Null when no row matches, which the next assertion catches.
        var groupId = await query.ExecuteScalarAsync();
        Assert.NotNull(groupId);
        // The facade edit page of the new group offers a Users field.
        Assert.Contains("name=\"Users\"", await session.ReadAsync($"/UserGroupFacades/Edit/{groupId}"));
    }

    [Fact]
    public async Task SeededAdministratorHasAnEmployeeCardToFill()
    {
        var session = await AdminAsync();

        // The seeded administrator's id opens its employee card for editing.
        var card = await session.ReadAsync($"/EmployeeCard/Edit/{await IdOfAsync("admin")}");

        Assert.Contains("name=\"EmployeeFullName\"", card);
    }

    [Fact]
    public async Task PrivacyPageAnswers()
    {
        // A plain GET as the administrator; OK means the page renders.
        var response = await (await AdminAsync()).SendAsync(HttpMethod.Get, "/Home/Privacy", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }
}
