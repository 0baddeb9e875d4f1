// Stand-in for the robot agent and the host service: signing in with a machine key and opening a hub
// connection, as both outside programs do.
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;

namespace RobotAgent;

/// <summary>
/// A hub token the server gave for a machine key, with the user name it answered.
/// </summary>
public sealed record SignIn(string Token, string? Username)
{
    /// <summary>
    /// The caller's id (the token's name identifier claim), which the host sends back in its reports.
    /// </summary>
    public string? Id()
    {
        var parts = Token.Split('.');
        if (parts.Length < 2)
        {
            return null;
        }

        var payload = parts[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        using var claims = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        foreach (var name in new[] { "nameid", "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier" })
        {
            if (claims.RootElement.TryGetProperty(name, out var id))
            {
                return id.ValueKind == JsonValueKind.String ? id.GetString() : id.GetRawText();
            }
        }

        return null;
    }
}

public static class Server
{
    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// An agent signs in at POST /token with the form field machineKey.
    /// </summary>
    public static Task<SignIn> AgentSignInAsync(Uri server, Guid key) => SignInAsync(server, "/token", "machineKey", key);

    /// <summary>
    /// A host signs in at POST /Hosts/Token with the form field machinekey.
    /// </summary>
    public static Task<SignIn> HostSignInAsync(Uri server, Guid key) => SignInAsync(server, "/Hosts/Token", "machinekey", key);

    /// <summary>
    /// A hub connection that signs in again for every (re)connect, so an expired token is replaced.
    /// </summary>
    public static HubConnection Connect(Uri server, string path, Func<Task<SignIn>> signIn, bool reconnect = true)
    {
        var builder = new HubConnectionBuilder()
            .WithUrl(new Uri(server, path), o => o.AccessTokenProvider = async () => (await signIn()).Token);
        if (reconnect)
        {
            builder.WithAutomaticReconnect();
        }

        return builder.Build();
    }

    private static async Task<SignIn> SignInAsync(Uri server, string path, string field, Guid key)
    {
        using var form = new FormUrlEncodedContent([new KeyValuePair<string, string>(field, key.ToString())]);
        using var response = await Http.PostAsync(new Uri(server, path), form);
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Sign-in at {path} refused ({(int)response.StatusCode}): {body}");
        }

        var signIn = JsonSerializer.Deserialize<SignIn>(body, Web);
        return string.IsNullOrEmpty(signIn?.Token)
            ? throw new HttpRequestException($"Sign-in at {path} gave no token: {body}")
            : signIn;
    }
}
