using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IZipService
{
    /// <summary>
    /// Detects the archive format of the stream and rewinds it.
    /// </summary>
    ArchiveType GetArchiveType(Stream stream);

    FileType GetFileType(Stream stream);

    FileType GetFileType(ArchiveType archiveType);

    string GetArchiveExtensionByFileType(FileType fileType);

    /// <summary>
    /// The entry point of the robot project in the archive.
    /// </summary>
    Task<string> GetMainEntryPoint(Stream stream);
}
