/*
 * Authenticates NuGet clients that send HTTP Basic credentials, with a personal access token as
 * the password. The header is decoded into a username and token, and the token is validated and
 * checked for the Nuget scope. The token's owner must exist and have exactly the given username.
 * On success a principal is built from the user's id, name and comma-joined roles, an "api"
 * target, the token id and one claim per token scope. The challenge adds a Basic realm header.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.NuGetServer.Core.Services;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;

namespace Master.UserAuth.NuGetApiAuthentication;

/// <summary>
/// Handles NuGet Basic authentication using Username and Personal Access Token (PAT).
/// </summary>
public class NuGetBasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly IPersonalAccessTokenService _patService;
    private readonly IUserReadService _userReadService;

    public NuGetBasicAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        System.Text.Encodings.Web.UrlEncoder encoder,
        IPersonalAccessTokenService patService,
        IUserReadService userReadService)
        : base(options, logger, encoder)
    {
        _patService = patService;
        _userReadService = userReadService;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out var authHeader))
        {
            // Without an Authorization header the scheme gives no result rather than failing, so
            // other schemes can still authenticate the request.
            return AuthenticateResult.NoResult();
        }

        string username;
        string token;

        try
        {
            var basicAuthHeader = AuthenticationHeaderValue.Parse(authHeader!);
            var credentialBytes = Convert.FromBase64String(basicAuthHeader.Parameter!);
            // Splitting into at most two parts keeps any later colons inside the token; for
            // "user:a:b" the username is "user" and the token is "a:b".
            var credentials = Encoding.UTF8.GetString(credentialBytes).Split([':'], 2);
            username = credentials[0];
            token = credentials[1];
        }
        catch
        {
            // A header that does not parse, a missing parameter, invalid Base64 or a decoded value
            // with no colon (so index 1 is missing) all throw and end here as a failure.
            return AuthenticateResult.Fail("Invalid Authorization Header");
        }

        var pat = await _patService.ValidateAsync(token);
        if (pat == null)
        {
            return AuthenticateResult.Fail("Invalid Username or Password");
        }

        if (!_patService.HasScope(pat, PatScope.Nuget))
        {
            return AuthenticateResult.Fail("Token does not have the required 'Nuget' scope.");
        }

        var user = await _userReadService.FindByIdAsync(pat.UserId);
        // A valid token alone is not enough: its owner's user name must equal the supplied
        // username in an exact, case-sensitive comparison, and a mismatch gets the same message as
        // a bad token.
        if (user == null || user.UserName != username)
        {
            return AuthenticateResult.Fail("Invalid Username or Password");
        }

        var roles = await _userReadService.GetRolesAsync(user.Id);
        var scopes = pat.Scopes.Split([','], StringSplitOptions.RemoveEmptyEntries);

        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.Role, string.Join(",", roles)),
            new("target", "api"),
            new("pat_id", pat.Id.ToString())
        };

        foreach (var scope in scopes)
        {
            claims.Add(new Claim("pat_scope", scope));
        }

        var identity = new ClaimsIdentity(claims, Scheme.Name);
        var principal = new ClaimsPrincipal(identity);

        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Response.Headers.WWWAuthenticate = "Basic realm=\"NuGet Server\"";
        await base.HandleChallengeAsync(properties);
    }
}
