using System.Net;
using Master.Areas.Identity.Pages.Account;
using Master.Tests.Startup;

namespace Master.Tests.Mvc;

/// <summary>
/// The sign-in page checks the password through the authentication strategies of the token API.
/// </summary>
[Collection("Database")]
public class LoginTests
{
    [Fact]
    public async Task WithDirectorySignInOnlyTheLocalPasswordIsRefused()
    {
        using var server = ProgramFixture.Start("directory_only", new() { ["SecurityConfiguration:ActiveDirectoryOnly"] = "true" }, fresh: true);
        var session = new BrowserSession(server);

        var response = await session.SignInAsync("admin", "Admin123!");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(LoginModel.InvalidLoginMessage, await response.Content.ReadAsStringAsync());
    }
}
