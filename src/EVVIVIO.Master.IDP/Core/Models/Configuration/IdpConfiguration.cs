namespace EVVIVIO.Master.IDP.Core.Models.Configuration;

/// <summary>
/// Settings of the IDP module, registered as a service. No caller reads a member yet.
/// </summary>
public class IdpConfiguration
{
}
