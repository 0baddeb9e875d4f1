using System.Security.Claims;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.Common.Extensions;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// True when the principal signed in to the application itself (the Identity application
    /// cookie), not only through an external or intermediate scheme.
    /// </summary>
    public static bool IsApplicationAuthenticated(this ClaimsPrincipal? principal)
        => principal != null && principal.Identities.Any(identity =>
            identity.IsAuthenticated && identity.AuthenticationType == IdentityConstants.ApplicationScheme);

    /// <summary>
    /// True for a robot agent: a token issued for the hubs ("target" claim "hub") whose name is the
    /// numeric id of the agent.
    /// </summary>
    public static bool IsAgent(this ClaimsPrincipal? principal)
        => principal?.Identity is { IsAuthenticated: true }
           && principal.FindFirst("target")?.Value == "hub"
           && long.TryParse(principal.Identity.Name, out _);

    public static bool IsAdmin(this ClaimsPrincipal? principal)
        => principal != null && principal.IsInRole("Admin");
}
