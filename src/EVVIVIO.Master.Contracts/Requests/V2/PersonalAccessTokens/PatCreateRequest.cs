namespace EVVIVIO.Master.Contracts.Requests.V2.PersonalAccessTokens;

/// <summary>
/// A new personal access token: its name, scope names and optional expiry (UTC).
/// </summary>
public class PatCreateRequest
{
    public string Name { get; set; } = null!;

    public List<string> Scopes { get; set; } = [];

    public DateTime? ExpiresAt { get; set; }
}
