namespace EVVIVIO.Master.Contracts.Models.Enums;

/// <summary>
/// An external sign-in a user can be given.
/// </summary>
public enum AuthenticationType
{
    ActiveDirectory,
    Kerberos,
    OpenId,
}
