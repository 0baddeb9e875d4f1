using System.Security.Claims;

namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// Holds the principal of the current Blazor circuit; Principal is null until it is set.
/// </summary>
public interface IIdentityProvider
{
    ClaimsPrincipal? Principal { get; }

    void SetClaimsPrincipal(ClaimsPrincipal claimsPrincipal);
}
