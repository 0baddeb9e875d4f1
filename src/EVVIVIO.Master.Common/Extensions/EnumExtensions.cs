using System.ComponentModel;
using System.Reflection;

namespace EVVIVIO.Master.Common.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The text of the member's [Description], or its name when it has none.
    /// </summary>
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
        ?? value.ToString();
}
