namespace EVVIVIO.Master.Contracts.Responses.V2.PersonalAccessTokens;

/// <summary>
/// A personal access token of the user, without its secret.
/// </summary>
public class PatListItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string TokenPrefix { get; set; } = null!;

    public List<string> Scopes { get; set; } = [];

    public DateTime? ExpiresAt { get; set; }

    public DateTime? LastUsedAt { get; set; }

    public bool IsRevoked { get; set; }

    public DateTime CreatedOn { get; set; }
}
