using EVVIVIO.Master.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// The kind of external sign-in to remove from a user.
/// </summary>
public class RemoveAuthenticationRequest
{
    public AuthenticationType AuthenticationType { get; set; }
}
