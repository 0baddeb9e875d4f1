/*
 * Drives the four request middlewares directly and checks, for each, what it leaves on the
 * response and whether it lets the request go on. Next stands in for the rest of the pipeline, and
 * small in-class doubles stand in for the claim, user, authentication and audit services. A test
 * builds a DefaultHttpContext through Context or Forwarded and calls the middleware once or
 * several times. It then reads the Location header, the status code, the headers, _nextCalled and
 * whatever the doubles recorded. The doubles return whatever the test put in their properties and
 * ignore the claims handed to them, so those properties set each case.
 */
using System.Net;
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.Http;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Middlewares;
using Master.UserAuthentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Master.Tests.CrossCutting;

public class MiddlewareTests
{
    /// <summary>
    /// Set by Next, so it shows whether a middleware passed the request on. xUnit builds a new
    /// class instance per test, so it starts false in each test. Within a test it stays true once
    /// set, so the asserts read it only after the call that matters.
    /// </summary>
    private bool _nextCalled;

    /// <summary>
    /// Does nothing but record that the pipeline was reached.
    /// </summary>
    private Task Next(HttpContext _)
    {
        _nextCalled = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every request gets the query ?page=2, which the expired-password redirect is expected to
    /// carry into its returnUrl. Its user has a Name claim that defaults to alice, the one name the
    /// Users double answers to. Extra claims, such as a security stamp, come before the name.
    /// </summary>
    private static DefaultHttpContext Context(string path, string userName = "alice", params Claim[] claims)
    {
        var context = new DefaultHttpContext();
        context.Request.Path = path;
        context.Request.QueryString = new QueryString("?page=2");
        var identityClaims = claims.Append(new Claim(ClaimTypes.Name, userName));
        // Giving the identity an authentication type is what makes IsAuthenticated true for this
        // principal.
        context.User = new ClaimsPrincipal(new ClaimsIdentity(identityClaims, IdentityConstants.ApplicationScheme));
        return context;
    }

    [Fact]
    public async Task PasswordChangeRequiredSendsToSetNewPasswordButLeavesItsOwnPageAlone()
    {
        var middleware = new PasswordChangeRequiredMiddleware(Next, new SecurityConfiguration());
        // Only the flag matters here; the security configuration stays at its defaults.
        var claims = new Claims { PasswordChangeRequired = true };

        var context = Context("/Agents");
        await middleware.InvokeAsync(context, claims);
        // An ordinary page is answered with a redirect and does not reach Next.
        Assert.Equal("/Identity/Account/SetNewPassword", context.Response.Headers.Location);
        Assert.False(_nextCalled);

        // The SetNewPassword page itself is let through, or the redirect would send the user back
        // to the page they are already on.
        await middleware.InvokeAsync(Context("/Identity/Account/SetNewPassword"), claims);
        Assert.True(_nextCalled);
    }

    [Fact]
    public async Task ExpiredPasswordRedirectsPagesWithReturnUrlAndRefusesApiCalls()
    {
        // With a 90-day limit, a change made 91 days ago counts as expired and one made 89 days
        // ago does not.
        var middleware = new PasswordChangeRequiredMiddleware(Next, new SecurityConfiguration { PasswordExpirationDays = 90 });
        var claims = new Claims { LastPasswordChange = DateTime.UtcNow.AddDays(-91) };

        var page = Context("/Agents");
        await middleware.InvokeAsync(page, claims);
        // The returnUrl is the URL-encoded path and query of the request: /Agents?page=2 becomes
        // %2FAgents%3Fpage%3D2.
        Assert.Equal("/Identity/Account/ChangePassword?returnUrl=%2FAgents%3Fpage%3D2", page.Response.Headers.Location);

        // A path under /api gets a 401 status instead of a redirect.
        var api = Context("/api/Agents/List");
        await middleware.InvokeAsync(api, claims);
        Assert.Equal(401, api.Response.StatusCode);

        // Moving the change to 89 days ago brings it within the limit, so this request reaches
        // Next.
        claims.LastPasswordChange = DateTime.UtcNow.AddDays(-89);
        await middleware.InvokeAsync(Context("/Agents"), claims);
        Assert.True(_nextCalled);
    }

    [Fact]
    public async Task SingleSessionSignsOutAnOlderSession()
    {
        var users = new Users(new MasterAppUser { Id = "u1", UserName = "alice" });
        var auth = new Auth();
        // The stored LastSessionId (new) differs from the session id of the request (old), so this
        // request comes from an earlier sign-in.
        var claims = new Claims { Stored = [new Claim("LastSessionId", "new")], SessionId = "old" };
        var middleware = new SingleUserSessionMiddleware(Next, new SecurityConfiguration { SessionActivityTimeoutMinutes = 30 });

        var context = Context("/Agents");
        await middleware.Invoke(context, users, auth, claims);

        // The older session is signed out and sent to AccessDenied without reaching Next.
        Assert.True(auth.SignedOut);
        Assert.Equal("/Identity/Account/AccessDenied", context.Response.Headers.Location);
        Assert.False(_nextCalled);
    }

    [Fact]
    public async Task SingleSessionRecordsActivityAtMostEveryThirtySeconds()
    {
        var users = new Users(new MasterAppUser { Id = "u1", UserName = "alice" });
        // The session ids match, so only the activity time is in play. It is written in round-trip
        // (O) format and starts 10 seconds old.
        var claims = new Claims { Stored = [new Claim("LastSessionId", "s1"), new Claim("LastActivityDate", DateTime.UtcNow.AddSeconds(-10).ToString("O"))], SessionId = "s1" };
        var middleware = new SingleUserSessionMiddleware(Next, new SecurityConfiguration { SessionActivityTimeoutMinutes = 30 });

        await middleware.Invoke(Context("/Agents"), users, new Auth(), claims);
        // At 10 seconds old, no claim is written.
        Assert.Empty(claims.Updated);

        // Replacing the second stored claim with one 31 seconds old passes the 30-second step, so
        // exactly one update, of LastActivityDate, is expected.
        claims.Stored[1] = new Claim("LastActivityDate", DateTime.UtcNow.AddSeconds(-31).ToString("O"));
        await middleware.Invoke(Context("/Agents"), users, new Auth(), claims);
        Assert.Equal("LastActivityDate", Assert.Single(claims.Updated));
        Assert.True(_nextCalled);
    }

    [Theory]
    [InlineData(true, "STAMP-1", false)]
    [InlineData(true, "stamp-2", true)]
    [InlineData(false, "STAMP-1", true)]
    public async Task UserActivationSignsOutDisabledUsersAndChangedSecurityStamps(bool lockoutEnabled, string cookieStamp, bool signedOut)
    {
        // The stored stamp is lower case; each case compares the cookie's stamp and the lockout
        // flag against this user.
        var user = new MasterAppUser { Id = "u1", UserName = "alice", LockoutEnabled = lockoutEnabled, SecurityStamp = "stamp-1" };
        var auth = new Auth();
        // Only the security configuration is given and the other constructor arguments are null,
        // so these cases pass only while the middleware's path does not use them.
        var lockOut = new LockOutManager(null, null, new SecurityConfiguration(), null, null, null);

        // Lockout enabled with STAMP-1 against stamp-1 is expected to stay signed in, so the
        // expected result treats the stamp comparison as ignoring case. stamp-2 differs and signs
        // out. LockoutEnabled false signs out even with a matching stamp.
        var context = Context("/Agents", "alice", new Claim("AspNet.Identity.SecurityStamp", cookieStamp));
        await new UserActivationMiddleware(Next).Invoke(context, new Users(user), auth, lockOut);

        Assert.Equal(signedOut, auth.SignedOut);
        // Signing out and passing the request on are expected to exclude each other.
        Assert.Equal(!signedOut, _nextCalled);
    }

    /// <summary>
    /// Settings shared by the forwarded-for tests: one known proxy, one known network, and one
    /// entry that does not parse as a network.
    /// </summary>
    private XForwardedForMitigationMiddleware ForwardedFor(XForwardedForMitigationMode mode)
        => new(Next, Options.Create(new ForwardedForHeaderSettings
        {
            MitigationMode = mode,
            KnownProxies = ["192.168.1.5"],
            KnownNetworks = ["10.0.0.0/8", "bad entry"],
        }));

    /// <summary>
    /// Builds a request that arrived from remoteIp carrying the given X-Forwarded-For chain; no
    /// path or user is set.
    /// </summary>
    private static DefaultHttpContext Forwarded(string header, string remoteIp)
    {
        var context = new DefaultHttpContext();
        context.Request.Headers["X-Forwarded-For"] = header;
        context.Connection.RemoteIpAddress = IPAddress.Parse(remoteIp);
        return context;
    }

    [Fact]
    public async Task ForwardedForChainThroughTrustedProxiesIsKept()
    {
        var audit = new Audit();
        var context = Forwarded("203.0.113.7, 10.1.2.3", "::ffff:192.168.1.5");

        await ForwardedFor(XForwardedForMitigationMode.RejectRequest).InvokeAsync(context, NullLogger<XForwardedForMitigationMiddleware>.Instance, audit);

        Assert.True(_nextCalled);
        // The header stays exactly as sent and nothing is audited.
        Assert.Equal("203.0.113.7, 10.1.2.3", context.Request.Headers["X-Forwarded-For"].ToString());
        Assert.Empty(audit.Records);
    }

    [Fact]
    public async Task ForwardedForFromAnUntrustedPeerIsRejectedAndAudited()
    {
        var audit = new Audit();
        var context = Forwarded("203.0.113.7", "198.51.100.9");

        await ForwardedFor(XForwardedForMitigationMode.RejectRequest).InvokeAsync(context, NullLogger<XForwardedForMitigationMiddleware>.Instance, audit);

        Assert.Equal(403, context.Response.StatusCode);
        Assert.False(_nextCalled);
        // The single audit record names the untrusted peer in its comment.
        Assert.Contains("198.51.100.9", Assert.Single(audit.Records).Comment);
    }

    [Fact]
    public async Task ForwardedForWithAnUntrustedHopIsStrippedInRemoveMode()
    {
        var audit = new Audit();
        var context = Forwarded("203.0.113.7, 172.16.0.1", "10.0.0.2");

        await ForwardedFor(XForwardedForMitigationMode.RemoveHeader).InvokeAsync(context, NullLogger<XForwardedForMitigationMiddleware>.Instance, audit);

        Assert.True(_nextCalled);
        Assert.False(context.Request.Headers.ContainsKey("X-Forwarded-For"));
        Assert.Single(audit.Records);
    }

    // Test doubles of the services the middlewares take (no implementation is in the build yet).
    private sealed class Claims : IClaimService
    {
        /// <summary>
        /// Each property is what the matching getter below returns, whatever claims are passed to
        /// it.
        /// </summary>
        public bool PasswordChangeRequired { get; set; }
        public DateTime? LastPasswordChange { get; set; }
        public List<Claim> Stored { get; set; } = [];
        public string SessionId { get; set; }
        /// <summary>
        /// Claim types passed to UpdateClaimAsync, in call order; the activity test counts them.
        /// </summary>
        public List<string> Updated { get; } = [];

        public bool GetPasswordChangeRequiredClaim(IEnumerable<Claim> claims) => PasswordChangeRequired;
        public DateTime? GetLastPasswordChangeDateClaim(IEnumerable<Claim> claims) => LastPasswordChange;
        public string GetSessionIdClaim(IEnumerable<Claim> claims) => SessionId;
        /// <summary>
        /// Hands back the Stored list itself, so replacing an item in Stored changes what the next
        /// call sees.
        /// </summary>
        public Task<IList<Claim>> GetClaimsAsync(string userId) => Task.FromResult<IList<Claim>>(Stored);
        public Task UpdateClaimAsync(string userId, string claimType, string value)
        {
            Updated.Add(claimType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Members the tested paths are not expected to use throw, so any call to one fails the
        /// test.
        /// </summary>
        public Task<IdentityResult> AddClaimAsync(string userId, Claim claim) => throw new NotSupportedException();
        public Task<IList<UserLoginInfo>> GetLoginsAsync(string userId) => throw new NotSupportedException();
        public bool GetBoolClaim(IEnumerable<Claim> claims, string claimType) => throw new NotSupportedException();
        public Task<string> GetDefaultAdminIdAsync() => throw new NotSupportedException();
        public Task<bool> GetDefaultAdminHasActiveDirectoryAccountAsync() => throw new NotSupportedException();
    }

    private sealed class Users(MasterAppUser user) : IUserReadService
    {
        /// <summary>
        /// Returns the one user only for its own name and null for any other name.
        /// </summary>
        public Task<MasterAppUser> FindByNameAsync(string userName) => Task.FromResult(userName == user.UserName ? user : null);

        public Task<MasterAppUser> FindByIdAsync(string userId) => throw new NotSupportedException();
        public Task<MasterAppUser> GetUserAsync(ClaimsPrincipal principal) => throw new NotSupportedException();
        public Task<List<MasterAppUser>> GetAllAsync() => throw new NotSupportedException();
        public Task<List<MasterAppUser>> GetUsersInRoleAsync(string roleName) => throw new NotSupportedException();
        public Task<List<string>> GetRolesAsync(string userId) => throw new NotSupportedException();
        public Task<int> GetAccessFailedCountAsync(string userId) => throw new NotSupportedException();
    }

    private sealed class Auth : IAppAuthenticationService
    {
        public bool SignedOut { get; private set; }

        /// <summary>
        /// Records the sign-out whatever includeEvvivio is.
        /// </summary>
        public Task SignOutAsync(bool includeEvvivio)
        {
            SignedOut = true;
            return Task.CompletedTask;
        }

        public Task RefreshSignInAsync(string userId) => throw new NotSupportedException();
        public Task<ClaimsPrincipal> CreateUserPrincipalAsync(string userId) => throw new NotSupportedException();
    }

    private sealed class Audit : IAuditService
    {
        public List<AuditRecord> Records { get; } = [];

        /// <summary>
        /// The forwarded-for middleware audits through this method; the records are kept for the
        /// asserts.
        /// </summary>
        public Task AddAuditRecordAnywayAsync(AuditRecord record)
        {
            Records.Add(record);
            return Task.CompletedTask;
        }

        public Task AddAuditRecord(string userName, LoggableAction loggableAction, string section, string objectId = null, string comment = null, string objectName = null, string userIp = null, string errorMessage = null, string oldValue = null, string parameter = null, string AccessorType = null) => throw new NotSupportedException();
        public Task AddAuditRecord(string userName, LoggableAction loggableAction, EVVIVIO.Master.Common.Enums.Sections section, string objectId = null, string comment = null, string objectName = null, string userIp = null, string action = null) => throw new NotSupportedException();
        public Task AddAuditRecord(AuditRecord record) => throw new NotSupportedException();
        public Task AddAuditRecordsAsync(IEnumerable<AuditRecord> records) => throw new NotSupportedException();
        public Task AddAuditRecordAsync(AuthAuditRecord record) => throw new NotSupportedException();
        public Task<EVVIVIO.Master.Common.ViewModels.Lists.ListItemsResult<EVVIVIO.Master.Common.ViewModels.Lists.AuditListItem>> ListAsync(EVVIVIO.Master.Common.Filters.Models.Filters.AuditListFilter? filters, EVVIVIO.Master.Common.Filters.Models.Paging.ListSortingModel[] sorters, int skip, int take) => throw new NotSupportedException();
        public IAsyncEnumerable<EVVIVIO.Master.Common.ViewModels.Lists.AuditListItem> StreamAsync(EVVIVIO.Master.Common.Filters.Models.Filters.AuditListFilter? filters, EVVIVIO.Master.Common.Filters.Models.Paging.ListSortingModel[] sorters) => throw new NotSupportedException();
    }
}
