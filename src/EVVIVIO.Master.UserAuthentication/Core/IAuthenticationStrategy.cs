namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// One way of signing a user in (password, directory, external provider, ...).
/// </summary>
public interface IAuthenticationStrategy
{
    Task<bool> IsAvailableAsync();
}
