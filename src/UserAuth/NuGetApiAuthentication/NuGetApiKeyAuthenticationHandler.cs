using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.NuGetServer.Core.Services;
using System.Security.Claims;

namespace Master.UserAuth.NuGetApiAuthentication;

/// <summary>
/// Scheme options for NuGet API key authentication.
/// </summary>
public class NuGetApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
    public const string DefaultScheme = "NuGetApiKeyAuthenticationScheme";
}

/// <summary>
/// Handles NuGet API key authentication using the X-NuGet-ApiKey header.
/// Authenticates a user by validating their Personal Access Token and returns
/// a principal with the token's scopes.
/// </summary>
public class NuGetApiKeyAuthenticationHandler : AuthenticationHandler<NuGetApiKeyAuthenticationOptions>
{
    private readonly IUserReadService _userReadService;
    private readonly IPersonalAccessTokenService _patService;
    private const string ApiKeyHeaderName = "X-NuGet-ApiKey";

    public NuGetApiKeyAuthenticationHandler(
        IOptionsMonitor<NuGetApiKeyAuthenticationOptions> options,
        ILoggerFactory logger,
        System.Text.Encodings.Web.UrlEncoder encoder,
        IUserReadService userReadService,
        IPersonalAccessTokenService patService)
        : base(options, logger, encoder)
    {
        _userReadService = userReadService;
        _patService = patService;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // Check for the X-NuGet-ApiKey header
        if (!Request.Headers.TryGetValue(ApiKeyHeaderName, out var apiKeyHeader))
        {
            // Unlike the bearer handler, a missing header is a failure, not NoResult.
            return AuthenticateResult.Fail($"Missing header: {ApiKeyHeaderName}");
        }

        // Only the first value of a repeated header is used.
        var token = apiKeyHeader[0];
        
        // Validate the PAT using the dedicated service
        var pat = await _patService.ValidateAsync(token);
        if (pat == null)
        {
            return AuthenticateResult.Fail("Invalid token.");
        }

        // Check if the token has the Nuget scope
        if (!_patService.HasScope(pat, PatScope.Nuget))
        {
            return AuthenticateResult.Fail("Token does not have the required 'Nuget' scope.");
        }

        // Load user
        var user = await _userReadService.FindByIdAsync(pat.UserId);
        if (user == null)
        {
            return AuthenticateResult.Fail("User not found.");
        }

        // Build claims
        var roles = await _userReadService.GetRolesAsync(user.Id);
        // Scopes are comma-separated; empty entries are dropped.
        var scopes = pat.Scopes.Split([','], StringSplitOptions.RemoveEmptyEntries);

        // The claim set matches the bearer PAT handler, including target "api", so the same
        // policies apply to both.
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.Role, string.Join(",", roles)),
            new("target", "api"),
            new("pat_id", pat.Id.ToString())
        };

        // Add scope claims for authorization filters
        foreach (var scope in scopes)
        {
            claims.Add(new Claim("pat_scope", scope));
        }

        var identity = new ClaimsIdentity(claims, Scheme.Name);
        var principal = new ClaimsPrincipal(identity);

        // The principal is set on the context as well as returned in the ticket.
        Request.HttpContext.User = principal;
        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }
}
