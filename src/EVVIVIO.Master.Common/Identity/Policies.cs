namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// Names of the authorization policies.
/// </summary>
public static class Policies
{
    /// <summary>Tokens whose "target" claim is "api".</summary>
    public const string ApiTargetTokenPolicy = "ApiTargetToken";
}
