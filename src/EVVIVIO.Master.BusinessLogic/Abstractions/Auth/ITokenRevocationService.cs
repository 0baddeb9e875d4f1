/*
 * Contract for revoking a refresh token with a given reason.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

public interface ITokenRevocationService
{
    Task RevokeRefreshTokenAsync(string refreshToken, string reason, CancellationToken cancellationToken);
}
