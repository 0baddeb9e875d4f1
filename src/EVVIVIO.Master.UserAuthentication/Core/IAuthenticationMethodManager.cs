using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.UserAuthentication.Core;

public interface IAuthenticationMethodManager
{
    /// <summary>
    /// The strategy of the given method, or null when there is none.
    /// </summary>
    Task<IAuthenticationStrategy?> GetStrategyAsync(AuthenticationMethod method);

    /// <summary>
    /// The strategies that are switched on, in the order they are to be tried.
    /// </summary>
    Task<IEnumerable<IAuthenticationStrategy>> GetActiveStrategiesAsync(bool isApiRequest);
}
