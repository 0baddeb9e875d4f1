using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.TestHost;

namespace Master.Tests.Startup;

/// <summary>
/// A browser session: keeps the cookies, posts forms with their antiforgery token; with
/// <paramref name="ajax"/> every request comes as the pages' scripts send it.
/// </summary>
public sealed class BrowserSession(TestServer server, bool ajax = false)
{
    private static readonly Regex Token = new("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
    private readonly Dictionary<string, string> _cookies = [];

    public Task<HttpResponseMessage> SignInAsync(string login = "admin", string password = "Admin123!", string path = "/Identity/Account/Login") =>
        PostAsync(path, path, new() { ["Input.Email"] = login, ["Input.Password"] = password });

    /// <summary>Signs in as the seeded administrator, unless the session has been used already.</summary>
    public async Task AdminAsync()
    {
        if (_cookies.Count == 0) Assert.Equal(HttpStatusCode.Redirect, (await SignInAsync()).StatusCode);
    }

    /// <summary>Posts the fields to <paramref name="url"/> with the antiforgery token of the page <paramref name="formUrl"/>.</summary>
    public async Task<HttpResponseMessage> PostAsync(string formUrl, string url, Dictionary<string, string> fields)
    {
        var form = await SendAsync(HttpMethod.Get, formUrl);
        Assert.Equal(HttpStatusCode.OK, form.StatusCode);
        fields["__RequestVerificationToken"] = TokenOf(await form.Content.ReadAsStringAsync());
        return await SendAsync(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
    }

    /// <summary>A GET, or a POST of the form, answered with a page or a redirect: the text of the answer.</summary>
    public async Task<string> ReadAsync(string url, Dictionary<string, string>? form = null)
    {
        var response = await SendAsync(form == null ? HttpMethod.Get : HttpMethod.Post, url, form == null ? null : new FormUrlEncodedContent(form));
        Assert.True(response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Redirect, $"{url}: {response.StatusCode}");
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>A cookie that the pages' scripts would set.</summary>
    public void SetCookie(string name, string value) => _cookies[name] = value;

    public static string TokenOf(string page) => Token.Match(page).Groups[1].Value;

    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (ajax) request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        if (_cookies.Count > 0) request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => $"{c.Key}={c.Value}")));
        var response = await server.CreateClient().SendAsync(request);
        foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var set) ? set : [])
        {
            var pair = cookie.Split(';')[0].Split('=', 2);
            _cookies[pair[0]] = pair[1];
        }
        return response;
    }
}
