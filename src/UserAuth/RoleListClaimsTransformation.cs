using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;

namespace Master.UserAuth;

/// <summary>
/// The API, personal and NuGet tokens carry a user's roles as one comma-joined role claim; it is read
/// as one claim a role, so that IsInRole (IMasterUser.IsAdmin, IsDeveloper) sees each of them.
/// </summary>
public sealed class RoleListClaimsTransformation : IClaimsTransformation
{
    public Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        foreach (var identity in principal.Identities)
        {
            foreach (var joined in identity.FindAll(identity.RoleClaimType).Where(c => c.Value.Contains(',')).ToList())
            {
                identity.RemoveClaim(joined);
                foreach (var role in joined.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    identity.AddClaim(new Claim(identity.RoleClaimType, role));
                }
            }
        }

        return Task.FromResult(principal);
    }
}
