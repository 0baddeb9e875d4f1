namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// File type of an uploaded project, template or dependency package.
/// </summary>
public enum FileType
{
    Zip,

    /// <summary>
    /// A single project file (*.evvivio), uploaded as it is rather than in an archive.
    /// </summary>
    Evvivio,
}
