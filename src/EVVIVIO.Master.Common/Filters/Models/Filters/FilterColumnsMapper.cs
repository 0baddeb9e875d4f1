using System.Reflection;
using System.Text.Json;

using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Reads the quick filters a list offers from the ColumnSettingsAttribute of its row type.
/// </summary>
public static class FilterColumnsMapper
{
    /// <summary>
    /// Maps camel-cased column names to their quick filter element, in property order. The empty key
    /// holds the keyword search, which every list offers. With defaultFilter set only the columns whose
    /// quick filter is shown by default are mapped.
    /// </summary>
    public static Dictionary<string, FilterElements> FastFiltersMapping(Type listItemType, bool defaultFilter)
    {
        var result = new Dictionary<string, FilterElements>
        {
            [string.Empty] = FilterElements.FastFilterDefaultValue
        };

        foreach (var property in listItemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var settings = property.GetCustomAttribute<ColumnSettingsAttribute>(false);
            if (settings == null || settings.FastFilter == default)
            {
                continue;
            }

            if (defaultFilter && !settings.DefaultFastFilter)
            {
                continue;
            }

            result[JsonNamingPolicy.CamelCase.ConvertName(property.Name)] = settings.FastFilter;
        }

        return result;
    }
}
