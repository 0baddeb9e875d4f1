using System.IO.Compression;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads robot project packages: a zip archive whose manifest "project.json" may list its
/// dependencies ("dependencies", an object or array) and whose entry point declares its parameters.
/// </summary>
public class EvvivioProjectService : IEvvivioProjectService
{
    public async Task<bool> HasDependenciesAsync(Stream stream, ArchiveType archiveType)
    {
        if (archiveType != ArchiveType.Zip)
        {
            return false;
        }

        using var manifest = await ZipService.ZipService.ReadManifestAsync(stream);
        if (manifest == null || !manifest.RootElement.TryGetProperty("dependencies", out var dependencies))
        {
            return false;
        }

        return dependencies.ValueKind switch
        {
            JsonValueKind.Object => dependencies.EnumerateObject().Any(),
            JsonValueKind.Array => dependencies.GetArrayLength() > 0,
            _ => false,
        };
    }

    /// <summary>
    /// The parameters the entry point declares: the "Params" element under its XML root, one
    /// "Parameter" (Name, DefaultValueExpression, Description) each; a single project file is its own
    /// entry point. Null when the entry point is missing, not XML or declares no parameters.
    /// </summary>
    public async Task<ProjectParametersModel?> GetParametersAsync(Stream stream, string entryPoint)
    {
        try
        {
            using var archive = new ZipService.ZipService().GetArchiveType(stream) == ArchiveType.Zip ? new ZipArchive(stream, ZipArchiveMode.Read, true) : null;
            var wanted = entryPoint?.Replace('\\', '/').TrimStart('/');
            var entry = archive?.Entries.FirstOrDefault(e => string.Equals(e.FullName.Replace('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase));
            if (archive != null && entry == null)
            {
                return null;
            }

            await using var content = entry?.Open();
            var document = await XDocument.LoadAsync(content ?? stream, LoadOptions.None, CancellationToken.None);
            var declared = document.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Params");
            return declared == null
                ? null
                : new ProjectParametersModel
                {
                    Parameters = declared.Elements().Where(e => e.Name.LocalName == "Parameter").Select(p => new ProjectParameterModel
                    {
                        Name = Text(p, "Name") ?? string.Empty,
                        DefaultValueExpression = Text(p, "DefaultValueExpression"),
                        Description = Text(p, "Description"),
                    }).ToList(),
                };
        }
        catch (Exception e) when (e is InvalidDataException or XmlException)
        {
            return null;
        }
    }

    private static string? Text(XElement parameter, string name) => parameter.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
}
