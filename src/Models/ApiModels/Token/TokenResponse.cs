/*
 * Token reply sent as JSON, with Token written under the "access_token" key.
 */
using System.Text.Json.Serialization;

namespace Master.Models.ApiModels.Token;

public class TokenResponse
{
    [JsonPropertyName("username")]
    public string Username { get; init; }

    [JsonPropertyName("access_token")]
    public string Token { get; init; }
}
