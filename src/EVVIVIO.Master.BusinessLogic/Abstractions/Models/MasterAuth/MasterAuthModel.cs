namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterAuth;

/// <summary>
/// The external sign-in (Active Directory, Kerberos, OpenID) to add to a user.
/// </summary>
public class MasterAuthModel
{
    /// <summary>
    /// The id of the user at the external provider.
    /// </summary>
    public string ExternalProviderUserId { get; set; } = null!;
}
