namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Kind of a dependency package.
/// </summary>
public enum DependencyType
{
    NuGet,
}
