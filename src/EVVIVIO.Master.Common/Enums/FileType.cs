namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// File type of an uploaded project, template or dependency package.
/// No caller names a member yet.
/// </summary>
public enum FileType
{
}
