using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.IdentityModel.Tokens;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Hub identities of agents and the bearer tokens of machines, signed with the server's token key
/// (HMAC-SHA256) as the API tokens are.
/// </summary>
public class IdentityService : IIdentityService
{
    /// <summary>
    /// How long a machine token is valid.
    /// </summary>
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

    private readonly SigningCredentials _signingCredentials;

    public IdentityService(SymmetricSecurityKey securityKey)
    {
        _signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256);
    }

    /// <summary>
    /// The agent is known in the agent hub by its id (its <see cref="Agent.ClientId"/>, the name the
    /// hub addresses it by) and may call the hubs only ("target" hub). A deleted agent gets none.
    /// </summary>
    public ClaimsIdentity? GetAgentIdentity(Agent? agent)
    {
        if (agent == null || agent.IsDeleted)
        {
            return null;
        }

        return new ClaimsIdentity(
        [
            new Claim(ClaimTypes.NameIdentifier, agent.ClientId),
            new Claim(ClaimTypes.Name, agent.ClientId),
            new Claim("target", "hub"),
        ], "Token", ClaimTypes.Name, ClaimTypes.Role);
    }

    public string BuildTokenByClaims(ClaimsIdentity identity)
    {
        var now = DateTime.UtcNow;
        var token = new JwtSecurityToken(null, null, identity.Claims, now, now.Add(Lifetime), _signingCredentials);
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
