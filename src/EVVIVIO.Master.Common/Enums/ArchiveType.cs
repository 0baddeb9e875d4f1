namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Archive format of an uploaded package.
/// </summary>
public enum ArchiveType
{
    Unknown,
    Zip,
}
