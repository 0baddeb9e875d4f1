using System.IO.Compression;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services.ZipService;

/// <summary>
/// Package archives. A package is a zip archive; its entry point is named by the "main" property of
/// the manifest "project.json" at its root. A project may also be uploaded as its single file.
/// </summary>
public class ZipService : IZipService
{
    internal const string ManifestName = "project.json";

    private static readonly byte[] ZipSignature = [0x50, 0x4B, 0x03, 0x04];

    public ArchiveType GetArchiveType(Stream stream)
    {
        var start = stream.Position;
        var header = new byte[ZipSignature.Length];
        var read = stream.ReadAtLeast(header, header.Length, false);
        stream.Position = start;
        return read == header.Length && header.SequenceEqual(ZipSignature) ? ArchiveType.Zip : ArchiveType.Unknown;
    }

    public FileType GetFileType(Stream stream) => GetFileType(GetArchiveType(stream));

    /// <summary>
    /// A zip archive is a package; anything else is taken as a single project file.
    /// </summary>
    /// <exception cref="NotSupportedException">the archive type is none of these</exception>
    public FileType GetFileType(ArchiveType archiveType) => archiveType switch
    {
        ArchiveType.Zip => FileType.Zip,
        ArchiveType.Unknown => FileType.Evvivio,
        _ => throw new NotSupportedException($"Archive type {archiveType} is not supported"),
    };

    public string GetArchiveExtensionByFileType(FileType fileType) => "." + fileType.ToString().ToLowerInvariant();

    /// <exception cref="NotSupportedException">the stream is not a zip package naming its entry point</exception>
    public async Task<string> GetMainEntryPoint(Stream stream)
    {
        using var manifest = await ReadManifestAsync(stream) ?? throw new NotSupportedException($"The package has no {ManifestName}");
        return manifest.RootElement.TryGetProperty("main", out var main) && main.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(main.GetString())
            ? main.GetString()!
            : throw new NotSupportedException($"{ManifestName} names no entry point (\"main\")");
    }

    /// <summary>
    /// The manifest of the package, or null when the stream is not a zip archive or has none. The
    /// stream is left open at the position it was found.
    /// </summary>
    internal static async Task<JsonDocument?> ReadManifestAsync(Stream stream)
    {
        var start = stream.Position;
        try
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
            var entry = archive.GetEntry(ManifestName);
            if (entry == null)
            {
                return null;
            }

            await using var content = entry.Open();
            return await JsonDocument.ParseAsync(content);
        }
        catch (Exception e) when (e is InvalidDataException or JsonException)
        {
            return null;
        }
        finally
        {
            stream.Position = start;
        }
    }
}
