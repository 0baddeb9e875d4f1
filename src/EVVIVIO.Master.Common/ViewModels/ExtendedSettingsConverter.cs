using System.Reflection;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Stores the string properties of a settings model (such as Office365SettingsModel) as
/// ExtendedSettings entries named after the properties, and reads them back.
/// </summary>
public static class ExtendedSettingsConverter
{
    public static ExtendedSettings ToExtendedSettingsWrapper<T>(T model) where T : class
        => new()
        {
            Settings = StringProperties<T>()
                .Select(p => new ExtendedSetting { Name = p.Name, Value = (string?)p.GetValue(model) ?? string.Empty })
                .ToList(),
        };

    /// <summary>
    /// Properties with no entry keep their defaults; a null wrapper gives a new model.
    /// </summary>
    public static T FromExtendedSettingsWrapper<T>(ExtendedSettings? settings) where T : class, new()
    {
        var result = new T();
        foreach (var property in StringProperties<T>())
        {
            var setting = settings?.Settings.FirstOrDefault(s => s.Name == property.Name);
            if (setting != null)
            {
                property.SetValue(result, setting.Value);
            }
        }

        return result;
    }

    private static IEnumerable<PropertyInfo> StringProperties<T>()
        => typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite);
}
