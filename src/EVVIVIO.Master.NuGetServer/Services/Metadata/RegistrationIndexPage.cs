using System.Text.Json.Serialization;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// A page of a registration index, with its versions inline.
/// </summary>
public class RegistrationIndexPage
{
    [JsonPropertyName("@id")]
    public string PageUrl { get; set; } = null!;

    [JsonPropertyName("count")]
    public int Count => Items.Count;

    [JsonPropertyName("lower")]
    public string Lower { get; set; } = null!;

    [JsonPropertyName("upper")]
    public string Upper { get; set; } = null!;

    [JsonPropertyName("items")]
    public List<RegistrationIndexPageItem> Items { get; set; } = [];
}
