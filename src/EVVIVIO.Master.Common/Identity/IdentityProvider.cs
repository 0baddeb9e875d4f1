using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// The principal of the current scope: the one a Blazor layout set from its authentication state,
/// otherwise the user of the current HTTP request (MVC, API and hub calls set none).
/// </summary>
public sealed class IdentityProvider : IIdentityProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private ClaimsPrincipal? _principal;

    public IdentityProvider(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public ClaimsPrincipal? Principal => _principal ?? _httpContextAccessor.HttpContext?.User;

    public void SetClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
    {
        _principal = claimsPrincipal;
    }
}
