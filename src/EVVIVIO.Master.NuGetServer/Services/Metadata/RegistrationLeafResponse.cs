/*
 * JSON shape of the registration leaf for one package version, with its names fixed by attributes.
 */
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// Registration leaf of one package version (NuGet server API, registration resource).
/// </summary>
public class RegistrationLeafResponse
{
    [JsonPropertyName("@id")]
    public string RegistrationLeafUrl { get; set; } = null!;

    /// <summary>
    /// Every leaf carries these two type names by default; PackageMetadataService does not set
    /// them.
    /// </summary>
    [JsonPropertyName("@type")]
    public List<string> Type { get; set; } = ["Package", "http://schema.nuget.org/catalog#Permalink"];

    [JsonPropertyName("listed")]
    public bool Listed { get; set; } = true;

    [JsonPropertyName("packageContent")]
    public string PackageContentUrl { get; set; } = null!;

    [JsonPropertyName("published")]
    public DateTime Published { get; set; }

    /// <summary>
    /// Points back to the package's registration index.
    /// </summary>
    [JsonPropertyName("registration")]
    public string RegistrationIndexUrl { get; set; } = null!;
}
