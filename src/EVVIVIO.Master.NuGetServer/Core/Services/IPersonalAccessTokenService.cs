using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.NuGetServer.Core.Entities;

namespace EVVIVIO.Master.NuGetServer.Core.Services;

public interface IPersonalAccessTokenService
{
    /// <summary>
    /// Creates a token for the user. The plaintext token is returned only here.
    /// </summary>
    Task<PersonalAccessTokenCreateResult> CreateAsync(string? userId, string name, IReadOnlyCollection<PatScope> scopes, DateTime? expiresAt);

    Task<List<PersonalAccessToken>> ListByUserAsync(string? userId);

    Task RevokeAsync(long tokenId, string? userId);

    Task DeleteAsync(long tokenId, string? userId);

    /// <summary>
    /// The token record, or null when the token is unknown, revoked or expired.
    /// </summary>
    Task<PersonalAccessToken?> ValidateAsync(string token);

    bool HasScope(PersonalAccessToken token, PatScope scope);
}
