namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// File type of an uploaded project, template or dependency package.
/// </summary>
public enum FileType
{
    Zip,
}
