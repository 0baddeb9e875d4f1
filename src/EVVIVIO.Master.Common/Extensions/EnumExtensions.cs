using System.ComponentModel;
using System.Reflection;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Common.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The text of the member's [Description], or its name when it has none.
    /// </summary>
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
        ?? value.ToString();

    /// <summary>
    /// The file name extension of the file type, without the dot ("zip").
    /// </summary>
    public static string ToExtensionString(this FileType fileType) => fileType.ToString().ToLowerInvariant();
}
