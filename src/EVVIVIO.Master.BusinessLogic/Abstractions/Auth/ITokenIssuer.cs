/*
 * Contract for issuing tokens from an authorization code or from a refresh token.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

public interface ITokenIssuer
{
    Task<TokenExchangeResult> ExchangeAuthorizationCodeAsync(string code, CancellationToken cancellationToken);

    Task<TokenExchangeResult> RefreshTokensAsync(string refreshToken, CancellationToken cancellationToken);
}
