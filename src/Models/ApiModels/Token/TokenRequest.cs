/*
 * Login credentials read from JSON under the lowercase "username" and "password" keys.
 */
using System.Text.Json.Serialization;

namespace Master.Models.ApiModels.Token;

public class TokenRequest
{
    [JsonPropertyName("username")]
    public string UserName { get; init; }

    [JsonPropertyName("password")]
    public string Password { get; init; }
}
