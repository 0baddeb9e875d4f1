using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Specifications;

/// <summary>
/// Settings of a stored file type: a NuGet dependency is a ".nupkg", a zip package a ".zip"; any
/// other type (an attachment's own extension) takes any name and downloads as plain bytes.
/// </summary>
public static class FileTypeSettingsProvider
{
    private static readonly FileTypeSettings NuGet = new(".nupkg", "application/octet-stream");
    private static readonly FileTypeSettings Zip = new(".zip", "application/zip");
    private static readonly FileTypeSettings Any = new(string.Empty, "application/octet-stream");

    public static FileTypeSettings Get(string? fileType) => fileType switch
    {
        nameof(DependencyType.NuGet) => NuGet,
        nameof(FileType.Zip) => Zip,
        _ => Any,
    };
}
