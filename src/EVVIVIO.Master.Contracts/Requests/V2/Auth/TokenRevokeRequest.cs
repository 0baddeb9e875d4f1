using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Contracts.Requests.V2.Auth;

/// <summary>
/// The refresh token to revoke.
/// </summary>
public class TokenRevokeRequest
{
    [Required]
    [JsonPropertyName("token")]
    public string Token { get; set; } = null!;
}
