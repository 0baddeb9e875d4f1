/*
 * Runs the mail connectivity check against a host started with its own "mail_check" instance. The
 * test signs in and builds an account form whose SMTP server is a loopback port with no listener.
 * It posts that form to the form check and then to Create, and reads the stored account's id back
 * from the database to post to the by-id check. Both check answers must carry the same danger
 * alert: the form check renders the check component's element, and the by-id check renders a modal
 * dialog. One antiforgery token, taken from the Create page, serves all three posts.
 */
using System.Net;
using System.Net.Sockets;
using EVVIVIO.Master.Infrastructure.Database;
using Master.Tests.Startup;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The mail connectivity check through the program's own host: the check of the account form and the
/// check of a stored account answer with the check component, here naming a server that refuses.
/// </summary>
[Collection("Database")]
public sealed class MailConnectivityTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh host, which Dispose
    /// stops.
    /// </summary>
    private readonly TestServer _server = ProgramFixture.Start("mail_check");
    private readonly BrowserSession _browser;

    public MailConnectivityTests() => _browser = new BrowserSession(_server);

    [Fact]
    public async Task CheckOfTheFormAndOfAStoredAccountShowTheRefusingServer()
    {
        await _browser.AdminAsync();
        // The random suffix keeps the name unique, so the SingleAsync lookup below matches exactly
        // one row even if accounts from other runs remain.
        var name = $"mail-{Guid.NewGuid():N}";
        var form = new Dictionary<string, string>
        {
            ["Name"] = name, ["Email"] = "robot@example.test", ["Login"] = "robot", ["Password"] = "secret",
            ["UseSmtpAdjustments"] = "true", ["SmtpAdjustments.Protocol"] = "Smtp", ["SmtpAdjustments.Host"] = "127.0.0.1",
            ["SmtpAdjustments.Port"] = RefusedPort().ToString(), ["__RequestVerificationToken"] = BrowserSession.TokenOf(await _browser.ReadAsync("/MailAccounts/Create")),
        };

        // The form is only checked here, not saved; the account must still be created by the next
        // post before it can be found by name.
        var checkedForm = await _browser.ReadAsync("/MailAccounts/CheckEmailConnectivity", form);
        // The answer is not inspected; if Create stored nothing, the SingleAsync lookup throws and
        // fails the test.
        await _browser.ReadAsync("/MailAccounts/Create", form);
        // A context from the host's own factory reads the same database the host writes to, and it
        // is disposed when the method ends.
        await using var db = await _server.Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContextAsync();
        var id = (await db.Set<EVVIVIO.Master.Common.Models.Entities.MailAccountSettings>().SingleAsync(m => m.Name == name)).Id;
        var checkedAccount = await _browser.ReadAsync("/MailAccounts/CheckEmailConnectivityById", new()
        {
            ["mailAccountId"] = id.ToString(), ["__RequestVerificationToken"] = form["__RequestVerificationToken"],
        });

        // The form check and the by-id check must show the same alert text for the refusing
        // server.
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
        // Port 0 lets the system choose a free loopback port; once the listener stops, nothing
        // listens there, so a connection to it is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _server.Dispose();
}
