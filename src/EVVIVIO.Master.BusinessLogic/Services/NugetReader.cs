using System.IO.Compression;
using System.Xml.Linq;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads the manifest (the .nuspec at the root of a .nupkg zip archive) of a NuGet package.
/// </summary>
public static class NugetReader
{
    /// <summary>
    /// The manifest's id, version, licence (its expression or file name, else its URL), authors,
    /// tags and description; an empty model when the package has no manifest.
    /// </summary>
    /// <exception cref="InvalidDataException">the stream is not a zip archive</exception>
    public static NuspecModel ReadNuspec(Stream package)
    {
        using var archive = new ZipArchive(package, ZipArchiveMode.Read, leaveOpen: true);
        var entry = archive.Entries.FirstOrDefault(e => !e.FullName.Contains('/') && e.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
        if (entry == null)
        {
            return new NuspecModel();
        }

        using var stream = entry.Open();
        var metadata = XDocument.Load(stream).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "metadata");
        string? Value(string name) => metadata?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
        return new NuspecModel
        {
            Name = Value("id"),
            Version = Value("version"),
            License = Value("license") ?? Value("licenseUrl"),
            Authors = Value("authors"),
            Tags = Value("tags"),
            Description = Value("description"),
        };
    }
}
