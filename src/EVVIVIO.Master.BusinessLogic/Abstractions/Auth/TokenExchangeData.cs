using System.Text.Json.Serialization;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

/// <summary>
/// The tokens a successful exchange answers with, under their OAuth names.
/// </summary>
public class TokenExchangeData
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = null!;

    [JsonPropertyName("token_type")]
    public string TokenType { get; set; } = null!;

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get; set; } = null!;
}
