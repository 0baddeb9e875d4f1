/*
 * Tests three authentication handlers directly. Each handler is built with default options and
 * fakes for the token and user services, initialized on a fresh DefaultHttpContext that carries
 * one header, and then authenticated. The fake token service knows one token, and the fake user
 * service knows user u1, named alice.
 */
using System.Security.Claims;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.NuGetServer.Core.Entities;
using EVVIVIO.Master.NuGetServer.Core.Services;
using Master.UserAuth.NuGetApiAuthentication;
using Master.UserAuth.PatAuthentication;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Master.Tests.Api;

public class AuthenticationHandlerTests
{
    /// <summary>
    /// Returns new default options on every call and never reports changes.
    /// </summary>
    private sealed class Monitor<TOptions> : IOptionsMonitor<TOptions> where TOptions : new()
    {
        public TOptions CurrentValue => new();
        public TOptions Get(string name) => new();
        public IDisposable OnChange(Action<TOptions, string> listener) => null;
    }

    /// <summary>
    /// The empty entry between the two commas is dropped by the handler: the scope claims expected
    /// later are only Nuget and Mcp.
    /// </summary>
    private static readonly PersonalAccessToken Pat = new() { Id = 7, UserId = "u1", Scopes = "Nuget,,Mcp" };

    // Knows one token, "evvivio-good"; it carries the Nuget scope only when the test says so.
    private static IPersonalAccessTokenService Pats(bool nugetScope = true) => Fake<IPersonalAccessTokenService>.With(new()
    {
        ["ValidateAsync"] = a => Task.FromResult((string)a[0] == "evvivio-good" ? Pat : null),
        ["HasScope"] = a => nugetScope && (PatScope)a[1] == PatScope.Nuget,
    });

    /// <summary>
    /// Role lookups return Admin and User, but no test asserts them.
    /// </summary>
    private static readonly IUserReadService Users = Fake<IUserReadService>.With(new()
    {
        ["FindByIdAsync"] = a => Task.FromResult((string)a[0] == "u1" ? new MasterAppUser { Id = "u1", UserName = "alice" } : null),
        ["GetRolesAsync"] = _ => Task.FromResult(new List<string> { "Admin", "User" }),
    });

    private static async Task<AuthenticateResult> Run<THandler>(THandler handler, string header, string value)
        where THandler : IAuthenticationHandler
    {
        var context = new DefaultHttpContext();
        // A null header name leaves the request without any header, which is how ApiKey(null)
        // tests a missing key.
        if (header is not null)
            context.Request.Headers[header] = value;
        await handler.InitializeAsync(new AuthenticationScheme("test", null, typeof(THandler)), context);
        return await handler.AuthenticateAsync();
    }

    private static Task<AuthenticateResult> Bearer(string value) => Run(
        new PatAuthenticationHandler(new Monitor<PatAuthenticationOptions>(), NullLoggerFactory.Instance, System.Text.Encodings.Web.UrlEncoder.Default, Pats(), Users),
        "Authorization", value);

    private static Task<AuthenticateResult> ApiKey(string token, bool nugetScope = true) => Run(
        new NuGetApiKeyAuthenticationHandler(new Monitor<NuGetApiKeyAuthenticationOptions>(), NullLoggerFactory.Instance, System.Text.Encodings.Web.UrlEncoder.Default, Users, Pats(nugetScope)),
        token is null ? null : "X-NuGet-ApiKey", token);

    /// <summary>
    /// The credentials are sent UTF-8 encoded in base64, for example "alice:evvivio-good".
    /// </summary>
    private static Task<AuthenticateResult> Basic(string credentials) => Run(
        new NuGetBasicAuthenticationHandler(new Monitor<AuthenticationSchemeOptions>(), NullLoggerFactory.Instance, System.Text.Encodings.Web.UrlEncoder.Default, Pats(), Users),
        "Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));

    [Fact]
    public async Task PersonalTokenSignsInItsOwnerWithTheTokenScopes()
    {
        var result = await Bearer("Bearer evvivio-good");

        Assert.True(result.Succeeded);
        Assert.Equal("alice", result.Principal.Identity.Name);
        Assert.Equal("u1", result.Principal.FindFirstValue(ClaimTypes.NameIdentifier));
        Assert.Equal(["Nuget", "Mcp"], result.Principal.FindAll("pat_scope").Select(c => c.Value));
        Assert.Equal("7", result.Principal.FindFirstValue("pat_id"));
    }

    [Fact]
    public async Task UnknownPersonalTokenFailsWhileOtherBearerTokensAreLeftToOtherSchemes()
    {
        Assert.NotNull((await Bearer("Bearer evvivio-bad")).Failure);
        // An unknown evvivio- token is a failure, while a JWT-looking value gets None, which lets
        // the bearer JWT scheme still try it.
        Assert.True((await Bearer("Bearer eyJhbGciOi")).None);
    }

    [Fact]
    public async Task NuGetApiKeyNeedsAKnownTokenWithTheNugetScope()
    {
        Assert.True((await ApiKey("evvivio-good")).Succeeded);
        Assert.NotNull((await ApiKey("evvivio-good", nugetScope: false)).Failure);
        Assert.NotNull((await ApiKey("evvivio-bad")).Failure);
        // A missing API key header fails rather than returning None.
        Assert.NotNull((await ApiKey(null)).Failure);
    }

    [Fact]
    public async Task NuGetBasicNeedsTheTokenOwnersExactName()
    {
        Assert.True((await Basic("alice:evvivio-good")).Succeeded);
        // "Alice" differs from the owner name only in case and still fails, so the name comparison
        // is exact. A value with no colon fails too.
        Assert.NotNull((await Basic("Alice:evvivio-good")).Failure);
        Assert.NotNull((await Basic("alice")).Failure);
    }
}
