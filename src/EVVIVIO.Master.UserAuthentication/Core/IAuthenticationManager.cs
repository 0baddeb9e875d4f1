/*
 * Contract for trying to authenticate a context with a given strategy and returning the outcome.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

namespace EVVIVIO.Master.UserAuthentication.Core;

public interface IAuthenticationManager
{
    Task<AuthenticationResult> TryAuthenticateAsync(IAuthenticationStrategy strategy, AuthenticationContext context);
}
