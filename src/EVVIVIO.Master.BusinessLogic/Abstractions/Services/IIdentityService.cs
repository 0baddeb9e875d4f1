using System.Security.Claims;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Identities and bearer tokens for machines (agents) signing in with their key.
/// </summary>
public interface IIdentityService
{
    /// <summary>
    /// The identity of the agent, or null when there is no such agent.
    /// </summary>
    ClaimsIdentity? GetAgentIdentity(Agent? agent);

    string BuildTokenByClaims(ClaimsIdentity identity);
}
