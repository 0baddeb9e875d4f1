/*
 * JSON shape of one version's catalog entry inside a registration page. Each property is written
 * under the protocol name given by its attribute.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// The metadata of one package version in a registration page.
/// </summary>
public class RegistrationCatalogEntry
{
    [JsonPropertyName("@id")]
    public string Url { get; set; } = null!;

    [JsonPropertyName("id")]
    public string PackageId { get; set; } = null!;

    [JsonPropertyName("version")]
    public string Version { get; set; } = null!;

    [JsonPropertyName("authors")]
    public string? Authors { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = [];

    /// <summary>
    /// Defaults to listed, and PackageMetadataService never sets it, so every stored version
    /// appears as listed.
    /// </summary>
    [JsonPropertyName("listed")]
    public bool Listed { get; set; } = true;

    [JsonPropertyName("published")]
    public DateTime Published { get; set; }

    [JsonPropertyName("packageContent")]
    public string PackageContentUrl { get; set; } = null!;

    /// <summary>
    /// Carries the stored dependency JSON unchanged, in the shape written at indexing. It is null
    /// when the version has no stored groups.
    /// </summary>
    [JsonPropertyName("dependencyGroups")]
    public JsonElement? DependencyGroups { get; set; }
}
