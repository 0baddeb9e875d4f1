/*
 * These tests drive the project, template, dependency and NuGet package screens and the V1 API
 * against one server per class, started over its own "packages" database. Screens go through
 * ReadAsync and PostAsync. They share the _token field: ReadAsync picks up the antiforgery token
 * from each page it reads, and every form sent afterwards carries it, so a page must be read,
 * usually through SignInAsync, before the first PostAsync. V1 calls go through a bearer-token
 * client instead. Outcomes are checked by querying the database directly with ScalarAsync. Names
 * carry a random eight-character suffix so rows left by other tests in the same database never
 * match.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The program as Program builds it, in a database of its own, for the package screens and APIs.
/// </summary>
public sealed class PackagesFixture : IDisposable
{
    /// <summary>
    /// Started once per test class through IClassFixture; "packages" is also the name ScalarAsync
    /// passes to ProgramFixture.Connection, so the queries read the server's own database.
    /// </summary>
    public TestServer Server { get; } = ProgramFixture.Start("packages");

    public void Dispose() => Server.Dispose();
}

/// <summary>
/// Projects, templates, dependencies and the NuGet feed used as an administrator uses them: screens
/// signed in with the cookie, V1 calls with a bearer token.
/// </summary>
[Collection("Database")]
public sealed class PackagesPagesTests(PackagesFixture fixture) : IClassFixture<PackagesFixture>
{
    /// <summary>
    /// A minimal project document reused as the uploaded file for project versions, templates and
    /// even dependency uploads.
    /// </summary>
    private static readonly byte[] ProjectFile = Encoding.UTF8.GetBytes("<Project><Params /></Project>");
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own cookie
    /// session over the shared server.
    /// </summary>
    private readonly BrowserSession _browser = new(fixture.Server);
    /// <summary>
    /// Stays empty until ReadAsync finds a token on a page; PostAsync sends whatever it holds.
    /// </summary>
    private string _token = "";

    [Fact]
    public async Task ASingleProjectFileIsAcceptedAsAVersionAndDownloadsAsEvvivio()
    {
        var projectId = await AddProjectAsync();

        await PostAsync($"/ProjectVersions/Create/{projectId}", Form(("ProjectId", projectId), ("Version", "1.0.0"), ("EntryPoint", "main.evvivio")), ("FormFile", "main.evvivio", ProjectFile));

        // Downloads through the project's ActiveVersionId, so this relies on the version just
        // created having become the active one.
        var download = await _browser.SendAsync(HttpMethod.Get, $"/ProjectVersions/Download?id={await ScalarAsync("select \"ActiveVersionId\" from \"RpaProject\" where \"Id\" = @id", projectId)}");
        Assert.EndsWith(".evvivio", download.Content.Headers.ContentDisposition?.FileName);
        // An unknown version is not found, and the page is sent home.
        foreach (var unknown in new[] { "/ProjectVersions/Download?id=999999", "/ProjectTemplates/Download?id=999999", "/ProjectTemplates/DownloadVersion?id=999999" })
        {
            // 999999 is taken as an id with no row; the redirect is read from Location rather than
            // followed.
            Assert.Equal("/", (await _browser.SendAsync(HttpMethod.Get, unknown)).Headers.Location?.OriginalString);
        }
    }

    [Fact]
    public async Task TheTemplateVersionsPageListsTheTemplatesVersionsAndLinksItsCreateForm()
    {
        var templateId = await CreateTemplateAsync();

        var page = await ReadAsync($"/ProjectTemplateVersions/{templateId}");
        Assert.Contains($"href=\"/ProjectTemplateVersions/Create/{templateId}\"", page);
        // The template was created with one version, 1.0.0, so the JSON list reports a total of
        // exactly 1.
        var list = await ReadAsync($"/ProjectTemplateVersions/List?templateId={templateId}", Form(("Page", "1"), ("Size", "20"), ("FiltersSet.TemplateId", templateId)));
        Assert.Equal(1, JsonDocument.Parse(list).RootElement.GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task TemplateVersionAndTemplateAreDeletedThroughTheirDeletePages()
    {
        var templateId = await CreateTemplateAsync();
        // Adds a second version, 1.1.0, giving the template two rows.
        await PostAsync($"/ProjectTemplateVersions/Create/{templateId}", Form(("Id", "0"), ("TemplateId", templateId), ("FileName", "main.evvivio"), ("Version", "1.1.0")), ("FormFile", "main.evvivio", ProjectFile));
        // The lower id is the version created with the template.
        var oldVersion = await ScalarAsync("select min(\"Id\") from \"RpaProjectTemplateVersion\" where \"ProjectTemplateId\" = @id", templateId);
        // Makes the newer version active first, so the one being deleted is no longer the active
        // version; the scalar is unboxed to long for the form.
        await ReadAsync("/ProjectTemplateVersions/SetActiveVersion", Form(("templateId", templateId), ("selectedActiveVersionId", (long)(await ScalarAsync("select max(\"Id\") from \"RpaProjectTemplateVersion\" where \"ProjectTemplateId\" = @id", templateId))!)));

        // The delete page's form posts to a DeleteConfirmed action, whose URL is read from the
        // page instead of being assumed.
        await PostAsync(await FormActionAsync($"/ProjectTemplateVersions/Delete/{oldVersion}"), Form(("id", oldVersion!)));
        // Two versions minus the deleted one leaves a count of 1.
        Assert.Equal(1L, await ScalarAsync("select count(*) from \"RpaProjectTemplateVersion\" where \"ProjectTemplateId\" = @id", templateId));
        await PostAsync(await FormActionAsync($"/ProjectTemplates/Delete/{templateId}"), Form(("id", templateId)));

        Assert.Equal(0L, await ScalarAsync("select count(*) from \"RpaProjectTemplate\" where \"Id\" = @id", templateId));
    }

    [Fact]
    public async Task DependencyFormsCarryTheNestedVersionAndTheDependencyOfAVersion()
    {
        await SignInAsync();
        // The create form binds the first version through the nested Version prefix.
        Assert.Contains("name=\"Version.Version\"", await ReadAsync("/Dependencies/Create"));
        var name = "Dep." + Guid.NewGuid().ToString("N")[..8];
        await PostAsync("/Dependencies/Create", Form(("Id", "0"), ("Name", name), ("FileType", "0"), ("Version.Version", "1.0.0")), ("Version.File", name + ".nupkg", ProjectFile));

        var dependencyId = await ScalarAsync("select \"Id\" from \"Dependency\" where \"Name\" = @id", name);
        var versionId = await ScalarAsync("select \"Id\" from \"DependencyVersion\" where \"DependencyId\" = @id", dependencyId!);
        // The edit page must post back the owning dependency through a hidden Dependency.Id field.
        Assert.Matches($"name=\"Dependency.Id\" type=\"hidden\" value=\"{dependencyId}\"", await ReadAsync($"/DependencyVersions/Edit/{versionId}"));
    }

    [Fact]
    public async Task DependencyAndNugetPackageVersionListPagesShowAndLoadTheirVersions()
    {
        await SignInAsync();
        var name = await UploadDependencyAsync("1.0.0");
        var dependencyId = await ScalarAsync("select \"Id\" from \"Dependency\" where \"Name\" = @id", name);
        var package = await CreateNugetPackageAsync("Ann", "rpa");

        Assert.Contains("DependencyVersions/Create?dependencyId=", await ReadAsync($"/DependencyVersions?dependencyId={dependencyId}"));
        Assert.Contains("NugetDependencyVersions/Create?nugetDependencyName=", await ReadAsync($"/NugetDependencyVersions?id={package}"));
        // Lists versions filtered by BaseEntityId; the only version uploaded is 1.0.0, so it is
        // the first data row.
        var list = await ReadAsync("/DependencyVersions/List", Form(("Page", "1"), ("Size", "20"), ("BaseEntityId", dependencyId!)));
        Assert.Equal("1.0.0", JsonDocument.Parse(list).RootElement.GetProperty("data")[0].GetProperty("version").GetString());

        // Deleting one of two versions through the Delete form leads back to the package's versions page.
        await PostAsync($"/NugetDependencyVersions/Create?nugetDependencyName={package}", Form(("OriginalNugetName", package), ("Id", "0"), ("Name", package), ("Version.Version", "1.1.0")),
            ("Version.File", package + ".nupkg", Nupkg(package, "1.1.0", "Ann", "rpa")));
        // The package now has 1.0.0 and 1.1.0; this page deletes 1.0.0.
        var url = $"/NugetDependencyVersions/Delete/{package}?version=1.0.0";
        // The delete form has no action attribute, so it posts back to the same URL.
        var form = Regex.Match(await ReadAsync(url), "<form method=\"post\">.*?</form>", RegexOptions.Singleline).Value;
        // Collects each name/value pair from the form's tags, including the antiforgery token; a
        // name must come before its value in the tag, and values are HTML-decoded to undo entity
        // escaping.
        var fields = Regex.Matches(form, "name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Select(m => KeyValuePair.Create(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));
        var deleted = await _browser.SendAsync(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
        Assert.Equal($"/NugetDependencyVersions/Index/{package}", deleted.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task NugetPackageListLinksItsRowsPagesAndVersionsByThePackageNameAndItsEditIsReadOnly()
    {
        await SignInAsync();
        var package = await CreateNugetPackageAsync("Ann", "rpa");

        // Rows, paging and the Edit and Delete actions are keyed by the package name rather than a
        // numeric id.
        Assert.Contains("new NugetDependenciesListDefinitions('nugetDependencies', { actions: [\"Edit\",\"Delete\"], key: 'name'", await ReadAsync("/NugetDependencies"));
        var edit = await ReadAsync($"/NugetDependencies/Edit/{package}");
        Assert.Contains(package, edit);
        Assert.Contains("<fieldset disabled=\"disabled\">", edit);
    }

    [Fact]
    public async Task TheVersionFormsLeadBackToTheirVersionsPage()
    {
        var templateId = await CreateTemplateAsync();
        var name = await UploadDependencyAsync("1.0.0");
        var dependencyId = await ScalarAsync("select \"Id\" from \"Dependency\" where \"Name\" = @id", name);

        // Each case pairs a create form, the versions page it leads back to, and fields
        // deliberately sent without a file.
        foreach (var (form, back, fields) in new[] { ($"/ProjectTemplateVersions/Create/{templateId}", $"/ProjectTemplateVersions/{templateId}", Form(("TemplateId", templateId), ("Version", "9.0.0"))),
                     ($"/DependencyVersions/Create?dependencyId={dependencyId}", $"/DependencyVersions?dependencyId={dependencyId}", Form(("Dependency.Id", dependencyId!), ("Version", "9.0.0"))) })
        {
            Assert.Contains($"<a href=\"{back}\" class=\"element-form-button-back\">", await ReadAsync(form));
            // Sent without a file, the form comes back with the error.
            Assert.Contains("FileIsNotSpecifiedError", await ReadAsync(form, fields));
            // The versions page must itself load with 200.
            await ReadAsync(back);
        }
    }

    [Fact]
    public async Task V1UploadedProjectAndVersionDownloadByteForByte()
    {
        var (projectId, first, second) = await UploadProjectWithTwoVersionsAsync();

        Assert.Equal(first, await DownloadProjectAsync(projectId, "&version=1.0.0"));
        // The 1.1.0 archive comes back exactly as uploaded, even though it is not the active
        // version.
        Assert.Equal(second, await DownloadProjectAsync(projectId, "&version=1.1.0"));
    }

    [Fact]
    public async Task V1DownloadWithoutAVersionGivesTheActiveVersion()
    {
        var (projectId, first, _) = await UploadProjectWithTwoVersionsAsync();

        // An empty suffix sends no version; 1.1.0 was never made active, so the 1.0.0 archive is
        // expected.
        Assert.Equal(first, await DownloadProjectAsync(projectId, ""));
    }

    [Fact]
    public async Task V1UploadOfAnExistingDependencyVersionIsAConflict()
    {
        var name = await UploadDependencyAsync("1.0.0");

        // "1.0" is sent against the existing "1.0.0" and must be refused as the same version.
        var again = await UploadDependencyAsync("1.0", name, HttpStatusCode.Conflict);

        Assert.Equal(name, again);
    }

    [Fact]
    public async Task V1ProjectListIncludesAProjectWithoutVersions()
    {
        var projectId = await AddProjectAsync();

        var list = await (await ApiClientAsync()).GetFromJsonAsync<JsonElement>("/api/Projects/GetProjectList");

        // The project has no versions yet but still appears in the V1 list.
        Assert.Contains(list.GetProperty("projects").EnumerateArray(), p => p.GetProperty("id").GetInt64() == (long)projectId);
    }

    [Fact]
    public async Task NugetPackagesAreFilteredByAuthorAndTagChosenById()
    {
        await SignInAsync();
        // Random author and tag values keep packages from other tests out of the filtered results.
        var author = "Author" + Guid.NewGuid().ToString("N")[..8];
        var tag = "tag" + Guid.NewGuid().ToString("N")[..8];
        var tagged = await CreateNugetPackageAsync(author, tag);
        // Same author, different tag: the author filter alone would return both packages.
        await CreateNugetPackageAsync(author, "other");

        // Filters take lookup ids, so the author and tag titles are first resolved through the
        // filter endpoints.
        var authorId = await ChoiceAsync("ListNugetAuthor", author);
        var tagId = await ChoiceAsync("ListNugetTag", tag);
        var list = await ReadAsync("/NugetDependencies/List", Form(("Page", "1"), ("Size", "20"),
            ("FiltersSet.CustomFilters[0].FieldId", "AuthorsId"), ("FiltersSet.CustomFilters[0].Value", authorId),
            ("FiltersSet.CustomFilters[1].FieldId", "TagsId"), ("FiltersSet.CustomFilters[1].Value", tagId)));

        // The two filters combine, so only the package with both the author and the tag remains.
        Assert.Equal([tagged], JsonDocument.Parse(list).RootElement.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
    }

    /// <summary>A project uploaded through V1 as version 1.0.0 and given 1.1.0, not made active; the ids and the two archives.</summary>
    private async Task<(long ProjectId, byte[] First, byte[] Second)> UploadProjectWithTwoVersionsAsync()
    {
        // V1 calls use the bearer-token client, so no cookie sign-in or antiforgery token is
        // needed here.
        var client = await ApiClientAsync();
        var name = "v1-" + Guid.NewGuid().ToString("N")[..8];
        // Each archive holds a project.json manifest naming Main.evvivio as entry point together
        // with its version, plus that file.
        var archives = new[] { "1.0.0", "1.1.0" }.Select(version =>
        {
            var zip = new MemoryStream();
            // leaveOpen keeps the stream usable after the archive is disposed; disposal writes the
            // zip directory, so ToArray must come after the using block.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using (var manifest = new StreamWriter(archive.CreateEntry("project.json").Open())) manifest.Write($"{{\"main\":\"Main.evvivio\",\"version\":\"{version}\"}}");
                using (var main = archive.CreateEntry("Main.evvivio").Open()) main.Write(ProjectFile);
            }
            return zip.ToArray();
        }).ToArray();
        // The project file goes in the multipart field "file".
        MultipartFormDataContent File(byte[] archive) => new() { { new ByteArrayContent(archive), "file", name + ".zip" } };

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/Projects/UploadProject?name={name}&version=1.0.0", File(archives[0]))).StatusCode);
        // UploadProject returns no id, so it is looked up by the unique name.
        var projectId = (long)(await ScalarAsync("select \"Id\" from \"RpaProject\" where \"Name\" = @id", name))!;
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/Projects/UploadProjectVersion?projectId={projectId}&entryPoint=Main.evvivio&version=1.1.0", File(archives[1]))).StatusCode);
        return (projectId, archives[0], archives[1]);
    }

    /// <summary>
    /// version is a ready query suffix such as "&amp;version=1.0.0", or empty for none; the archive
    /// comes back base64-encoded in the JSON "value" property.
    /// </summary>
    private async Task<byte[]> DownloadProjectAsync(long projectId, string version)
    {
        var response = await (await ApiClientAsync()).PostAsync($"/api/Projects/DownloadProject?projectId={projectId}{version}", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("value").GetBytesFromBase64();
    }

    /// <summary>
    /// Returns the boxed database id so it can go straight into Form and ScalarAsync.
    /// </summary>
    private async Task<object> AddProjectAsync()
    {
        await SignInAsync();
        var name = "p-" + Guid.NewGuid().ToString("N")[..8];
        await PostAsync("/Projects/Add", Form(("Name", name), ("IsPrivate", "false")));
        return (await ScalarAsync("select \"Id\" from \"RpaProject\" where \"Name\" = @id", name))!;
    }

    /// <summary>
    /// The template file is posted under TemplateRepository; the edit date is fixed and
    /// TemplateType 0 is passed as is.
    /// </summary>
    private async Task<object> CreateTemplateAsync()
    {
        await SignInAsync();
        var name = "t-" + Guid.NewGuid().ToString("N")[..8];
        await PostAsync("/ProjectTemplates/Create", Form(("Id", "0"), ("Name", name), ("FileName", "main.evvivio"), ("Version", "1.0.0"),
            ("LastEditDate", "2026-01-01T00:00"), ("TemplateType", "0")), ("TemplateRepository", "main.evvivio", ProjectFile));
        return (await ScalarAsync("select \"Id\" from \"RpaProjectTemplate\" where \"Name\" = @id", name))!;
    }

    /// <summary>
    /// Posts a form, so the caller must already have signed in for the antiforgery token.
    /// </summary>
    private async Task<string> CreateNugetPackageAsync(string authors, string tags)
    {
        var id = "Pkg." + Guid.NewGuid().ToString("N")[..8];
        await PostAsync("/NugetDependencies/Create", Form(("Name", id)), ("Version.File", id + ".nupkg", Nupkg(id, "1.0.0", authors, tags)));
        return id;
    }

    /// <summary>
    /// Builds a package holding only a nuspec; its authors and tags are what the author and tag
    /// filters later find.
    /// </summary>
    private static byte[] Nupkg(string id, string version, string authors, string tags)
    {
        var nupkg = new MemoryStream();
        using (var zip = new ZipArchive(nupkg, ZipArchiveMode.Create, true))
        using (var nuspec = new StreamWriter(zip.CreateEntry(id + ".nuspec").Open()))
        {
            nuspec.Write($"<package><metadata><id>{id}</id><version>{version}</version><authors>{authors}</authors><description>d</description><tags>{tags}</tags></metadata></package>");
        }

        return nupkg.ToArray();
    }

    /// <summary>
    /// The file is the project document, not a real package; the expected status lets a caller
    /// check a refusal, and the name is returned either way.
    /// </summary>
    private async Task<string> UploadDependencyAsync(string version, string? name = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        name ??= "Dep." + Guid.NewGuid().ToString("N")[..8];
        var content = new MultipartFormDataContent { { new StringContent("NuGet"), "FileType" }, { new StringContent(name), "Name" }, { new StringContent(version), "Version" } };
        content.Add(new ByteArrayContent(ProjectFile), "File", name + ".nupkg");
        Assert.Equal(expected, (await (await ApiClientAsync()).PostAsync("/api/Dependencies/Upload", content)).StatusCode);
        return name;
    }

    private Task<HttpClient> ApiClientAsync() => ProgramFixture.ApiClientAsync(fixture.Server);

    /// <summary>
    /// Single throws unless exactly one returned item has this exact title, so a partial search
    /// match cannot slip through.
    /// </summary>
    private async Task<string> ChoiceAsync(string lookup, string title) =>
        JsonDocument.Parse(await ReadAsync($"/Filters/{lookup}?searchTerm={title}")).RootElement.GetProperty("items").EnumerateArray()
            .Single(i => i.GetProperty("title").GetString() == title).GetProperty("id").GetInt64().ToString();

    /// <summary>
    /// Takes the first form whose action ends in DeleteConfirmed and decodes entities such as
    /// &amp;amp; in its query string.
    /// </summary>
    private async Task<string> FormActionAsync(string page) =>
        WebUtility.HtmlDecode(Regex.Match(await ReadAsync(page), "<form[^>]*action=\"([^\"]*DeleteConfirmed)\"").Groups[1].Value);

    private async Task<object?> ScalarAsync(string sql, object id)
    {
        await using var db = new NpgsqlConnection(ProgramFixture.Connection("packages"));
        await db.OpenAsync();
        await using var query = new NpgsqlCommand(sql, db);
        query.Parameters.AddWithValue("id", id);
        return await query.ExecuteScalarAsync();
    }

    /// <summary>
    /// Values go through ToString, so boxed long ids become plain digits; a repeated key makes
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> Form(params (string Key, object Value)[] fields) => fields.ToDictionary(f => f.Key, f => f.Value.ToString()!);

    /// <summary>
    /// Signing in alone yields no token, so a form page is read afterwards to fill _token.
    /// </summary>
    private async Task SignInAsync()
    {
        await _browser.AdminAsync();
        await ReadAsync("/Projects/Add");
    }

    /// <summary>
    /// Posts the form (multipart with a file) with the page's antiforgery token; the action answers with a redirect.
    /// </summary>
    private async Task PostAsync(string path, Dictionary<string, string> fields, (string Name, string FileName, byte[] Content)? file = null)
    {
        // Overwrites any token field the caller passed.
        fields["__RequestVerificationToken"] = _token;
        HttpContent content = new FormUrlEncodedContent(fields);
        // With a file, all fields move into a multipart body, because a URL-encoded body cannot
        // carry the upload.
        if (file is { } f)
        {
            var multipart = new MultipartFormDataContent();
            foreach (var (key, value) in fields) multipart.Add(new StringContent(value), key);
            multipart.Add(new ByteArrayContent(f.Content), f.Name, f.FileName);
            content = multipart;
        }

        var response = await _browser.SendAsync(HttpMethod.Post, path, content);
        // Only a 302 counts as success; any other status fails with the response body, such as a
        // validation message, shown in the assertion text.
        Assert.True(response.StatusCode == HttpStatusCode.Redirect, $"{path}: {response.StatusCode} {await response.Content.ReadAsStringAsync()}");
    }

    /// <summary>
    /// A form turns the request into a POST carrying the current token; only 200 is accepted.
    /// </summary>
    private async Task<string> ReadAsync(string path, Dictionary<string, string>? form = null)
    {
        if (form != null) form["__RequestVerificationToken"] = _token;
        var response = await _browser.SendAsync(form == null ? HttpMethod.Get : HttpMethod.Post, path, form == null ? null : new FormUrlEncodedContent(form));
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {response.StatusCode}");
        var text = await response.Content.ReadAsStringAsync();
        // Pages without a token keep the previous one, so a JSON response does not clear it.
        if (BrowserSession.TokenOf(text) is { Length: > 0 } token) _token = token;
        return text;
    }
}
