using System.Text.RegularExpressions;
using Microsoft.AspNetCore.TestHost;

namespace Master.Tests.Mvc;

/// <summary>
/// A browser session: keeps the cookies, posts forms with their antiforgery token.
/// </summary>
public sealed class PeopleSession(TestServer server)
{
    private readonly Dictionary<string, string> _cookies = [];

    public async Task<HttpResponseMessage> SignInAsync(string login, string password) =>
        await PostAsync("/Identity/Account/Login", "/Identity/Account/Login", new() { ["Input.Email"] = login, ["Input.Password"] = password });

    public async Task<HttpResponseMessage> PostAsync(string formUrl, string url, Dictionary<string, string> fields)
    {
        var form = await GetStringAsync(formUrl);
        fields["__RequestVerificationToken"] = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await SendAsync(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
    }

    public async Task<string> GetStringAsync(string url) => await (await SendAsync(HttpMethod.Get, url, null)).Content.ReadAsStringAsync();

    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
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
