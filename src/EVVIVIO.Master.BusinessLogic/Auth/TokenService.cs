/*
 * Turns an authorization code or a refresh token into a new token pair, and revokes refresh
 * tokens. All state lives in the distributed cache. Code entries map a code to a user id, while
 * refresh and revoked entries are keyed by the uppercase SHA-256 hex of the token, so this class
 * stores only the hash of a refresh token. Both exchange paths end in IssueAsync, which loads the
 * user, builds the JWT and stores the hash of the new refresh token. Failures come back as a
 * TokenExchangeResult with an error code and description.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Common;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.IdentityModel.Tokens;

namespace EVVIVIO.Master.BusinessLogic.Auth;

/// <summary>
/// Issues API tokens: a JWT signed with the server's key (lifetime SecurityConfiguration
/// ExpirationTimeMinutes) and a refresh token. Authorization codes are read from the distributed
/// cache under <see cref="AuthorizationCodeKeyPrefix"/> (value: the user id) and can be used once.
/// A refresh token is used once: refreshing revokes it and issues a new pair. The access token
/// carries the claims of the V1 token (roles, target "api", the user's own claims).
/// </summary>
public class TokenService : ITokenIssuer, ITokenRevocationService
{
    public const string AuthorizationCodeKeyPrefix = "AuthCode_";
    private const string RefreshKeyPrefix = "RefreshToken_";
    private const string RevokedKeyPrefix = "RevokedRefreshToken_";
    /// <summary>
    /// Refresh entries and revoked markers share this 30-day absolute expiry. A marker is written
    /// at revocation time, so it outlives the refresh entry it replaces.
    /// </summary>
    private static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(30);

    private readonly IDistributedCache _cache;
    private readonly UserManager<MasterAppUser> _userManager;
    private readonly SymmetricSecurityKey _key;
    private readonly SecurityConfiguration _securityConfiguration;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IUserReadService _userReadService;
    private readonly IClaimService _claimService;

    public TokenService(IDistributedCache cache, UserManager<MasterAppUser> userManager, SymmetricSecurityKey key,
        SecurityConfiguration securityConfiguration, IDateTimeProvider dateTimeProvider,
        IUserReadService userReadService, IClaimService claimService)
    {
        _userReadService = userReadService;
        _claimService = claimService;
        _cache = cache;
        _userManager = userManager;
        _key = key;
        _securityConfiguration = securityConfiguration;
        _dateTimeProvider = dateTimeProvider;
    }

    public async Task<TokenExchangeResult> ExchangeAuthorizationCodeAsync(string code, CancellationToken cancellationToken)
    {
        var userId = await _cache.GetStringAsync(AuthorizationCodeKeyPrefix + code, cancellationToken);
        if (userId == null)
        {
            return Failure("invalid_grant", "The authorization code is invalid, expired or already used.");
        }
        // The entry is removed before issuing, so reusing the code gets invalid_grant even if
        // IssueAsync then fails with user_not_found.
        await _cache.RemoveAsync(AuthorizationCodeKeyPrefix + code, cancellationToken);
        return await IssueAsync(userId, cancellationToken);
    }

    public async Task<TokenExchangeResult> RefreshTokensAsync(string refreshToken, CancellationToken cancellationToken)
    {
        // The hash is computed the same way as when IssueAsync stored the token, so the keys
        // match.
        var hash = Hash(refreshToken);
        // The revoked marker is checked first, so a token that was already rotated or revoked
        // yields revoked_token rather than invalid_token.
        if (await _cache.GetStringAsync(RevokedKeyPrefix + hash, cancellationToken) != null)
        {
            return Failure("revoked_token", "The refresh token was revoked.");
        }
        var userId = await _cache.GetStringAsync(RefreshKeyPrefix + hash, cancellationToken);
        if (userId == null)
        {
            return Failure("invalid_token", "The refresh token is invalid or expired.");
        }
        // The old token is consumed and marked "Rotated" before the new pair is issued, so it
        // stays consumed even when IssueAsync then reports user_not_found.
        await RevokeRefreshTokenAsync(refreshToken, "Rotated", cancellationToken);
        return await IssueAsync(userId, cancellationToken);
    }

    public async Task RevokeRefreshTokenAsync(string refreshToken, string reason, CancellationToken cancellationToken)
    {
        var hash = Hash(refreshToken);
        // An unknown or expired token returns quietly without writing a revoked marker, so a later
        // refresh with it gets invalid_token.
        if (await _cache.GetStringAsync(RefreshKeyPrefix + hash, cancellationToken) == null)
        {
            return;
        }
        await _cache.RemoveAsync(RefreshKeyPrefix + hash, cancellationToken);
        await _cache.SetStringAsync(RevokedKeyPrefix + hash, reason,
            new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = RefreshTokenLifetime }, cancellationToken);
    }

    private async Task<TokenExchangeResult> IssueAsync(string userId, CancellationToken cancellationToken)
    {
        var user = await _userManager.FindByIdAsync(userId);
        if (user == null)
        {
            return Failure("user_not_found", "The user does not exist.");
        }

        // For example, with ExpirationTimeMinutes set to 60 the lifetime is one hour, and
        // ExpiresIn becomes 3600.
        var lifetime = TimeSpan.FromMinutes(_securityConfiguration.ExpirationTimeMinutes);
        // All roles are joined into a single Role claim, so roles Admin and Operator give
        // "Admin,Operator". The claims from IClaimService are then appended after the four fixed
        // claims.
        var jwt = new JwtSecurityToken(
            claims: new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id),
                new Claim(ClaimTypes.Name, user.UserName ?? string.Empty),
                new Claim(ClaimTypes.Role, string.Join(",", await _userReadService.GetRolesAsync(user.Id))),
                new Claim("target", "api")
            }.Concat(await _claimService.GetClaimsAsync(user.Id)),
            notBefore: _dateTimeProvider.Now,
            expires: _dateTimeProvider.Now.Add(lifetime),
            signingCredentials: new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));

        // 32 random bytes encode to a 44-character Base64 string. Only this raw value reaches the
        // caller; the cache keeps its hash.
        var refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        await _cache.SetStringAsync(RefreshKeyPrefix + Hash(refreshToken), user.Id,
            new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = RefreshTokenLifetime }, cancellationToken);

        return new TokenExchangeResult
        {
            IsSuccess = true,
            Data = new TokenExchangeData
            {
                AccessToken = new JwtSecurityTokenHandler().WriteToken(jwt),
                TokenType = "Bearer",
                ExpiresIn = (int)lifetime.TotalSeconds,
                RefreshToken = refreshToken
            }
        };
    }

    private static TokenExchangeResult Failure(string code, string description) =>
        new() { IsSuccess = false, ErrorCode = code, ErrorDescription = description };

    /// <summary>
    /// The token's UTF-8 bytes are hashed with SHA-256 and written as 64 uppercase hex characters;
    /// the same input always gives the same key.
    /// </summary>
    private static string Hash(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
}
