namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// Names of the authorization policies.
/// </summary>
public static class AuthorizationPolicies
{
    /// <summary>Tokens whose "target" claim is "api" or "hub".</summary>
    public const string ApiOrHubTargetToken = "ApiOrHubTargetToken";
}
