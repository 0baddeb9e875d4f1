/*
 * Covers the IDP template screens on a test server that has the Idp feature on: a template's Edit
 * page and the form that adds a sample to it. CreateTemplateAsync signs in and makes a template
 * with one scanned sample through IIdpTemplatesEntityService, resolved from a new service scope,
 * and returns its id for the pages. Each test then posts a form the way its page does, with the
 * antiforgery token or hidden fields taken from the page itself, and reads the Edit page back to
 * see the change.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.IDP.Core.ViewModels;
using Master.Tests.Services;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The IDP template screens (flag Idp on): a template's Edit page and its samples' form.
/// </summary>
[Collection("Database")]
public sealed class IdpTemplatePagesTests : IDisposable
{
    private readonly TestServer _server = ProgramFixture.Start("idp_pages", new() { ["FeatureManagement:Idp"] = "true" });
    private readonly BrowserSession _browser;

    public IdpTemplatePagesTests() => _browser = new BrowserSession(_server);

    public void Dispose() => _server.Dispose();

    /// <summary>A scan as the IDP tests make one: a PDF page drawn to an image, without a text layer.</summary>
    private static byte[] Scan(string text) => PdfReader.ReadPage(IdpServicesTests.Pdf([(text, 20, 170)]), 0).Png;

    private async Task<long> CreateTemplateAsync()
    {
        await _browser.AdminAsync();
        // The entity service is taken from a scope that is disposed when this method returns.
        using var scope = _server.Services.CreateScope();
        var template = await scope.ServiceProvider.GetRequiredService<IIdpTemplatesEntityService>().CreateAsync(new IdpTemplateModel
        {
            Name = $"idp-{Guid.NewGuid():N}",
            Samples = [new IdpTemplateSampleViewModel { Description = "default", TemplateImage = Scan("INVOICE") }],
        });
        return template.Id;
    }

    [Fact]
    public async Task ASampleAddedThroughCreateSampleIsListedOnItsTemplatesEditPage()
    {
        var id = await CreateTemplateAsync();
        var formUrl = $"/IdpTemplates/CreateSample?templateId={id}";
        // The second sample's image is sent as a PNG file in the TemplateImageFile field.
        var image = new ByteArrayContent(Scan("INVOICE 2"));
        image.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        var form = new MultipartFormDataContent
        {
            { new StringContent(BrowserSession.TokenOf(await _browser.ReadAsync(formUrl))), "__RequestVerificationToken" },
            { new StringContent("0"), "Id" },
            { new StringContent(id.ToString()), "TemplateId" },
            { new StringContent("second scan"), "Description" },
            { new StringContent("{\"Anchors\":[{\"Text\":\"INVOICE\"}]}"), "IdpTemplateStructureJson" },
            { image, "TemplateImageFile", "scan.png" },
        };

        // The form is posted to the same URL that showed it, templateId query included.
        var saved = await _browser.SendAsync(HttpMethod.Post, formUrl, form);

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        Assert.Equal($"/IdpTemplates/Edit/{id}", saved.Headers.Location?.OriginalString);
        // The new description must be in a table cell followed by a cell linking to EditSample
        // with a numeric id.
        Assert.Matches("<td>second scan</td>\\s*<td><a href=\"/IdpTemplates/EditSample/\\d+\"", await _browser.ReadAsync($"/IdpTemplates/Edit/{id}"));
    }

    [Fact]
    public async Task TheEditPageSavesANewName()
    {
        var id = await CreateTemplateAsync();
        // The fields of the page's form as it posts them.
        var form = Regex.Match(await _browser.ReadAsync($"/IdpTemplates/Edit/{id}"), "<form[^>]*action=\"/IdpTemplates/Edit/.*?</form>", RegexOptions.Singleline).Value;
        // Only inputs whose name comes before their value match; values are HTML-decoded so they
        // post as a browser would send them, and ToDictionary throws if an input name appears
        // twice.
        var fields = Regex.Matches(form, "<input[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        var name = $"renamed-{Guid.NewGuid():N}";
        fields["IdpTemplate.Name"] = name;

        var saved = await _browser.SendAsync(HttpMethod.Post, $"/IdpTemplates/Edit/{id}", new FormUrlEncodedContent(fields));

        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        // The reloaded Edit page must show the new name in its field.
        Assert.Contains($"name=\"IdpTemplate.Name\" value=\"{name}\"", await _browser.ReadAsync($"/IdpTemplates/Edit/{id}"));
    }
}
