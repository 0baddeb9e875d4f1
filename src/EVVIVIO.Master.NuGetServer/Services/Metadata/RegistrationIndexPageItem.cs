using System.Text.Json.Serialization;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// One version in a registration page: its leaf, metadata and content address.
/// </summary>
public class RegistrationIndexPageItem
{
    [JsonPropertyName("@id")]
    public string LeafUrl { get; set; } = null!;

    [JsonPropertyName("catalogEntry")]
    public RegistrationCatalogEntry CatalogEntry { get; set; } = null!;

    [JsonPropertyName("packageContent")]
    public string PackageContentUrl { get; set; } = null!;
}
