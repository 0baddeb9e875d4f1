namespace EVVIVIO.Master.Common.Identity;

/// <summary>
/// Names of the authentication schemes.
/// </summary>
public static class AuthenticationSchemes
{
    /// <summary>JWT bearer tokens (the scheme name of JwtBearerDefaults).</summary>
    public const string BearerScheme = "Bearer";
}
