using System.Text.Json.Serialization;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// Registration index of one package (NuGet server API, registration resource): one page holding
/// every version.
/// </summary>
public class BaGetterRegistrationIndexResponse
{
    [JsonPropertyName("@id")]
    public string RegistrationIndexUrl { get; set; } = null!;

    [JsonPropertyName("@type")]
    public List<string> Type { get; set; } = ["catalog:CatalogRoot", "PackageRegistration", "catalog:Permalink"];

    [JsonPropertyName("count")]
    public int Count => Pages.Count;

    [JsonPropertyName("items")]
    public List<RegistrationIndexPage> Pages { get; set; } = [];
}
