using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Specifications;

/// <summary>
/// The extension an upload must have and the content type and name a download gets.
/// </summary>
public class FileTypeSettings : IFileTypeSettings
{
    public FileTypeSettings(string extension, string contentType)
    {
        Extension = extension;
        ContentType = contentType;
    }

    public string Extension { get; }

    public string ContentType { get; }

    public string GetFileName(DependencyVersion version) => $"{version.Dependency.Name}.{version.Version}{Extension}";

    public string GetFileName(DataQueueItemAttachmentFile file) => file.NameWithExtension;
}
