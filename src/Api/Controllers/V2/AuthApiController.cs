/*
 * Serves two anonymous endpoints under api/v2/auth: one issues tokens from an authorization code
 * or a refresh token, and one revokes a refresh token. Token first checks the bound model. It then
 * picks the issuer call by grant type, and answers 400 without calling the issuer when the needed
 * field is empty or the grant type is unknown. When the issuer reports a failure, Token turns its
 * error code into a 401 or 400 response. Revoke passes the token to the revocation service and
 * answers 200 once that awaited call returns.
 */
using Asp.Versioning;
using Master.Api.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.Contracts.Requests.V2.Auth;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Authentication API for V2 JWT token endpoints
/// </summary>
[ApiVersion("2.0")]
[ApiController]
[ServiceFilter(typeof(Attributes.ApiExceptionFilterAttribute<AuthApiController>))]
[Route("api/v{version:apiVersion}/auth")]
public class AuthApiController : ControllerBase
{
    /// <summary>
    /// Set once by the constructor. The issuer serves Token only and the revocation service serves
    /// Revoke only.
    /// </summary>
    private readonly ITokenIssuer _tokenIssuer;
    private readonly ITokenRevocationService _tokenRevocationService;
    private readonly ILogger<AuthApiController> _logger;

    public AuthApiController(
        ITokenIssuer tokenIssuer,
        ITokenRevocationService tokenRevocationService,
        ILogger<AuthApiController> logger)
    {
        _tokenIssuer = tokenIssuer;
        _tokenRevocationService = tokenRevocationService;
        _logger = logger;
    }

    /// <summary>
    /// Exchange authorization code for access and refresh tokens
    /// </summary>
    /// <param name="request">Token exchange request containing the authorization code</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Access and refresh tokens</returns>
    [HttpPost("token")]
    [AllowAnonymous]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(TokenExchangeData))]
    public async Task<IActionResult> Token(
        [FromBody] TokenExchangeRequest request,
        CancellationToken cancellationToken)
    {
        // An invalid model is logged with each error message joined by "; " and the requested
        // grant type, then returned as 400, so the issuer is never reached.
        if (!ModelState.IsValid)
        {
            _logger.LogWarning("Validation error: {Errors}. GrantType: {GrantType}",
                string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)),
                request.GrantType);

            return BadRequest(ModelState.GetErrorMessages());
        }

        TokenExchangeResult result;

        // Matching is exact and case-sensitive, so "Authorization_Code" falls to the default
        // branch and gets unsupported_grant_type.
        switch (request.GrantType)
        {
            case "authorization_code":
                // A null or empty code returns 400 invalid_request here, so the issuer is only
                // called with a non-empty code; the refresh_token branch applies the same rule to
                // RefreshToken.
                if (string.IsNullOrEmpty(request.Code))
                    return BadRequest(new { error = "invalid_request", error_description = "Code is required for authorization_code grant type" });
                result = await _tokenIssuer.ExchangeAuthorizationCodeAsync(request.Code, cancellationToken);
                break;

            case "refresh_token":
                if (string.IsNullOrEmpty(request.RefreshToken))
                    return BadRequest(new { error = "invalid_request", error_description = "Refresh token is required for refresh_token grant type" });
                result = await _tokenIssuer.RefreshTokensAsync(request.RefreshToken, cancellationToken);
                break;

            default:
                return BadRequest(new { error = "unsupported_grant_type", error_description = $"Grant type '{request.GrantType}' is not supported" });
        }

        // A failed result is logged and its code and description are echoed in the body. Each
        // listed code maps to 401, and any other code, null included, maps to 400; for example
        // "expired_code" gives 401 while "invalid_scope" gives 400.
        if (!result.IsSuccess)
        {
            _logger.LogWarning(
                "Token exchange failed. GrantType: {GrantType}, Error: {ErrorCode}, Description: {ErrorDescription}",
                request.GrantType, result.ErrorCode, result.ErrorDescription);

            // Return appropriate HTTP status code based on error type
            var statusCode = result.ErrorCode switch
            {
                "replay_attack" => StatusCodes.Status401Unauthorized, // Security violation
                "revoked_token" => StatusCodes.Status401Unauthorized, // Revoked
                "expired_token" => StatusCodes.Status401Unauthorized, // Expired
                "expired_code" => StatusCodes.Status401Unauthorized, // Expired code
                "invalid_token" => StatusCodes.Status401Unauthorized, // Invalid token
                "invalid_grant" => StatusCodes.Status401Unauthorized, // Invalid/expired code or token issue
                "used_code" => StatusCodes.Status401Unauthorized, // Code already used
                "user_not_found" => StatusCodes.Status401Unauthorized, // User not exists
                _ => StatusCodes.Status400BadRequest // Client error (malformed request, unsupported grant type)
            };

            return StatusCode(statusCode, new
            {
                error = result.ErrorCode,
                error_description = result.ErrorDescription
            });
        }

        _logger.LogInformation("Token exchange successful. GrantType: {GrantType}", request.GrantType);

        // Only result.Data goes into the 200 body, matching the TokenExchangeData type declared
        // for that status.
        return Ok(result.Data);
    }

    /// <summary>
    /// Revoke refresh token
    /// </summary>
    /// <param name="request">Token revocation request containing refresh token</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Revocation status</returns>
    [HttpPost("revoke")]
    [AllowAnonymous]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> Revoke(
        [FromBody] TokenRevokeRequest request,
        CancellationToken cancellationToken)
    {
        // Same validation path as Token, except the log carries no request field.
        if (!ModelState.IsValid)
        {
            _logger.LogWarning("Validation error: {Errors}",
                string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)));

            return BadRequest(ModelState.GetErrorMessages());
        }

        // The reason text is fixed for every call. Because the call is awaited, Ok is reached only
        // after the service finishes without throwing.
        await _tokenRevocationService.RevokeRefreshTokenAsync(request.Token, "User requested revocation", cancellationToken);

        // Per RFC 7009, revoke endpoint returns 200 OK regardless of whether token existed
        _logger.LogInformation("Token revoked via API");

        return Ok();
    }
}
