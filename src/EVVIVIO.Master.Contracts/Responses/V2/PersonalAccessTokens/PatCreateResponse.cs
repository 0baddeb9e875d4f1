namespace EVVIVIO.Master.Contracts.Responses.V2.PersonalAccessTokens;

/// <summary>
/// A created personal access token with its plaintext value, shown only once.
/// </summary>
public class PatCreateResponse
{
    public long Id { get; set; }

    public string Token { get; set; } = null!;

    public string Name { get; set; } = null!;

    public List<string> Scopes { get; set; } = [];

    public DateTime? ExpiresAt { get; set; }
}
