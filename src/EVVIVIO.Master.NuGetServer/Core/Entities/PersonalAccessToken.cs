namespace EVVIVIO.Master.NuGetServer.Core.Entities;

public class PersonalAccessToken
{
    public long Id { get; set; }

    public string UserId { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string TokenPrefix { get; set; } = string.Empty;

    /// <summary>
    /// SHA-256 of the token (hex); the token itself is not stored.
    /// </summary>
    public string TokenHash { get; set; } = string.Empty;

    /// <summary>
    /// Comma-separated scope names.
    /// </summary>
    public string Scopes { get; set; } = string.Empty;

    public DateTime? ExpiresAt { get; set; }

    public DateTime? LastUsedAt { get; set; }

    public bool IsRevoked { get; set; }

    public DateTime CreatedOn { get; set; }
}
