/*
 * Reads ColumnSettingsAttribute from the row type registered for a list. It reports which columns
 * cannot be hidden, cannot be sorted, have a fast filter, or show that filter by default, each as
 * a list of camel-cased property names.
 */
using System.Reflection;
using System.Text.Json;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;

using static Master.Services.Presentation.Lists.ColumnDefinitionsProvider;

namespace Master.Services.Presentation.Lists;

internal static class TableSettingsProvider
{
    public static TableSpecification ColumnsSettings(string listName)
    {
        // The name is camel-cased before lookup, so Queues finds queues; an unknown name yields an
        // empty specification instead of an exception.
        if (!AvailableProviders.TryGetValue(JsonNamingPolicy.CamelCase.ConvertName(listName), out var providerDtoType))
        {
            return new TableSpecification();
        }

        var columnsData = providerDtoType
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => new { property = JsonNamingPolicy.CamelCase.ConvertName(p.Name), attr = p.GetCustomAttribute(typeof(ColumnSettingsAttribute), false) })
            .Where(p => p.attr is not null)
            .ToDictionary(p => p.property, p => (ColumnSettingsAttribute)p.attr);

        var result = new TableSpecification
        {
            ColumnsHidingDisabled = columnsData.Where(p => p.Value.HidingDisabled).Select(p => p.Key).ToList(),
            ColumnsSortingDisabled = columnsData.Where(p => p.Value.SortingDisabled).Select(p => p.Key).ToList(),
            ColumnsWithFastFilter = columnsData.Where(p => p.Value.FastFilter != default).Select(p => p.Key).ToList(),
            ColumnsWithDefaultFastFilters = columnsData.Where(p => p.Value.DefaultFastFilter && p.Value.FastFilter != default).Select(p => p.Key).ToList()
        };

        return result;
    }
}
