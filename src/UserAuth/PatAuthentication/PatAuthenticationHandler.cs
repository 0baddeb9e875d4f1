/*
 * Authenticates management API calls that carry a personal access token as "Authorization: Bearer"
 * followed by the token's own prefix. A request without such a header, or whose bearer value lacks
 * the prefix, gets no result so other schemes can handle it. A prefixed token that fails
 * validation, or whose user is missing, fails. No scope is required here; the token's scopes only
 * become "pat_scope" claims, alongside the user's id, name and comma-joined roles, an "api" target
 * and the token id.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.NuGetServer.Core.Services;
using System.Security.Claims;

namespace Master.UserAuth.PatAuthentication;

public class PatAuthenticationOptions : AuthenticationSchemeOptions
{
    public const string DefaultScheme = "PersonalAccessTokenScheme";
}

/// <summary>
/// Handles authentication for Personal Access Tokens on management endpoints (e.g. /api/tokens).
/// Expects token in 'Authorization: Bearer evvivio-...' format.
/// </summary>
public class PatAuthenticationHandler : AuthenticationHandler<PatAuthenticationOptions>
{
    private readonly IPersonalAccessTokenService _patService;
    private readonly IUserReadService _userReadService;
    private const string BearerPrefix = "Bearer ";
    private const string TokenPrefix = "evvivio-";

    public PatAuthenticationHandler(
        IOptionsMonitor<PatAuthenticationOptions> options,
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
        if (!Request.Headers.TryGetValue("Authorization", out var authHeader))
        {
            return AuthenticateResult.NoResult();
        }

        var headerValue = authHeader.ToString();
        // The header is read as one string; a value such as "Basic ..." skips this scheme instead
        // of failing it.
        if (!headerValue.StartsWith(BearerPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return AuthenticateResult.NoResult();
        }

        // For "Bearer evvivio-abc", the token is "evvivio-abc"; the PAT prefix stays part of the
        // token passed to validation.
        var token = headerValue.Substring(BearerPrefix.Length);
        // The bearer prefix check ignores case, but the token prefix check is case-sensitive, so
        // "Evvivio-" is not handled here.
        if (!token.StartsWith(TokenPrefix, StringComparison.Ordinal))
        {
            return AuthenticateResult.NoResult();
        }

        var pat = await _patService.ValidateAsync(token);
        if (pat is null)
        {
            // From this point the request plainly targets this scheme, so each problem is reported
            // as a failure rather than as no result.
            return AuthenticateResult.Fail("Invalid or expired token.");
        }

        var user = await _userReadService.FindByIdAsync(pat.UserId);
        if (user is null)
        {
            return AuthenticateResult.Fail("User not found.");
        }

        var roles = await _userReadService.GetRolesAsync(user.Id);
        // Empty entries are dropped, so "a,,b" gives two scope claims and an empty scope string
        // gives none.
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

        // The principal is set on the current context here, as well as being returned in the
        // ticket.
        Request.HttpContext.User = principal;
        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }
}
