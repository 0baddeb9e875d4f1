using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Contracts.Requests.V2.Auth;

/// <summary>
/// An OAuth-style token request: an authorization code or a refresh token to exchange.
/// </summary>
public class TokenExchangeRequest
{
    /// <summary>
    /// "authorization_code" or "refresh_token".
    /// </summary>
    [Required]
    [JsonPropertyName("grant_type")]
    public string GrantType { get; set; } = null!;

    [JsonPropertyName("code")]
    public string? Code { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }
}
