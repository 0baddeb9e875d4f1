namespace EVVIVIO.Master.Common.Enums;

public static class FileTypesConverter
{
    /// <summary>
    /// The file type a dependency of this kind is stored under (<c>Dependency.FileType</c>).
    /// </summary>
    public static string Convert(this DependencyType type) => type.ToString();
}
