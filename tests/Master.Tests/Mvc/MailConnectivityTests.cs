using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Master.Tests.Mvc;

/// <summary>
/// The mail connectivity check through the program's own host: the check of the account form and the
/// check of a stored account answer with the check component, here naming a server that refuses.
/// </summary>
[Collection("Database")]
public sealed class MailConnectivityTests : IDisposable
{
    private static readonly Regex Token = new("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
    private readonly TestServer _server;
    private readonly HttpClient _client;
    private readonly Dictionary<string, string> _cookies = [];

    public MailConnectivityTests()
    {
        var connection = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
            ?? "Host=localhost;Username=master;Password=master") { Database = Master.Tests.Startup.ProgramFixture.Database("mail_check") };
        _server = Master.Tests.Startup.ProgramFixture.Start(Program.CreateWebHostBuilder([])
            .UseEnvironment("Development")
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DefaultConnection"] = connection.ConnectionString,
                ["Quartz:quartz.scheduler.instanceName"] = nameof(MailConnectivityTests),
            })));
        _client = _server.CreateClient();
    }

    [Fact]
    public async Task CheckOfTheFormAndOfAStoredAccountShowTheRefusingServer()
    {
        var login = await SendAsync("/Identity/Account/Login");
        await SendAsync("/Identity/Account/Login", new()
        {
            ["Input.Email"] = "admin", ["Input.Password"] = "Admin123!", ["__RequestVerificationToken"] = TokenOf(login),
        });
        var name = $"mail-{Guid.NewGuid():N}";
        var form = new Dictionary<string, string>
        {
            ["Name"] = name, ["Email"] = "robot@example.test", ["Login"] = "robot", ["Password"] = "secret",
            ["UseSmtpAdjustments"] = "true", ["SmtpAdjustments.Protocol"] = "Smtp", ["SmtpAdjustments.Host"] = "127.0.0.1",
            ["SmtpAdjustments.Port"] = RefusedPort().ToString(), ["__RequestVerificationToken"] = TokenOf(await SendAsync("/MailAccounts/Create")),
        };

        var checkedForm = await SendAsync("/MailAccounts/CheckEmailConnectivity", form);
        await SendAsync("/MailAccounts/Create", form);
        await using var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        var id = (await db.Set<EVVIVIO.Master.Common.Models.Entities.MailAccountSettings>().SingleAsync(m => m.Name == name)).Id;
        var checkedAccount = await SendAsync("/MailAccounts/CheckEmailConnectivityById", new()
        {
            ["mailAccountId"] = id.ToString(), ["__RequestVerificationToken"] = form["__RequestVerificationToken"],
        });

        Assert.Contains("<div class=\"alert alert-danger mb-0\">GenericSmtpErrorMessage</div>", checkedForm);
        Assert.Contains("id=\"check-email-connectivity-component\"", checkedForm);
        Assert.Contains("<div class=\"alert alert-danger mb-0\">GenericSmtpErrorMessage</div>", checkedAccount);
        Assert.Contains("class=\"modal-dialog", checkedAccount);
    }

    /// <summary>
    /// A loopback port that no one listens on.
    /// </summary>
    private static int RefusedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string TokenOf(string page) => Token.Match(page).Groups[1].Value;

    /// <summary>
    /// A GET, or a POST of the form, with the cookies gathered so far; a redirect counts as success.
    /// </summary>
    private async Task<string> SendAsync(string path, Dictionary<string, string>? form = null)
    {
        var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
        if (_cookies.Count > 0)
        {
            request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => $"{c.Key}={c.Value}")));
        }
        var response = await _client.SendAsync(request);
        Assert.True(response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Redirect, $"{path}: {response.StatusCode}");
        foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : [])
        {
            var pair = cookie.Split(';')[0].Split('=', 2);
            _cookies[pair[0]] = pair[1];
        }

        return await response.Content.ReadAsStringAsync();
    }

    public void Dispose()
    {
        _client.Dispose();
        _server.Dispose();
    }
}
