/*
 * Answers which filters a list screen offers: fast filters, and custom filter fields built by the
 * ICustomFilterFieldDefinition classes. Custom fields are found by resolving every registered
 * definition and taking the first whose ListName equals the requested name. Fast filters come from
 * one of two places. When the camel-cased list name has a registered column definitions provider,
 * they are derived from saved table settings or from the provider's defaults, and the
 * private-items filter depends on the user. Otherwise a fixed per-list table is used. Unknown
 * lists yield empty results rather than errors.
 */
using System.Text.Json;
using Master.Controllers;
using Master.Services.Presentation.Lists;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters;

public class FilterFieldDefinitionProvider : IFilterFieldDefinitionProvider
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ITableSettingsService _tableSettingsService;

    /// <summary>
    /// Fixed fast-filter sets per list name, used when the list has no column definitions provider
    /// and always used by ListFilterFields. Keys are enum member names or literals and are matched
    /// case-sensitively, so "agentsMonitoring" must be requested with that exact casing.
    /// </summary>
    private readonly Dictionary<string, List<FilterElements>> _fastFilterElemets = new()
    {
        [Sections.Agents.ToString()] = [FilterElements.FastFilterDefaultValue, FilterElements.AccessGroup],
        [Sections.agentsMonitoring.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.Hosts.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.Projects.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.TaskQueues.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.TaskQueueItems.ToString()] =
        [
            FilterElements.TaskQueueItemStatusFilter,
            FilterElements.TaskQueueItemRetriesToday,
            FilterElements.Robot,
            FilterElements.TaskQueueItemQueueName
        ],
        [Sections.Processes.ToString()] =
            [FilterElements.FastFilterDefaultValue, FilterElements.ProcessesHasLog, FilterElements.AccessGroup],
        [Sections.BPM.ToString()] =
            [FilterElements.FastFilterDefaultValue, FilterElements.ProcessesHasLog, FilterElements.AccessGroup],
        [Sections.ProcessHistories.ToString()] =
            [FilterElements.RangeFilterDefaultValue, FilterElements.ProcessesHasLog, FilterElements.HistoryAccessGroup],
        [Sections.ProcessLogs.ToString()] = [FilterElements.RangeFilterDefaultValue],
        [Sections.Schedulers.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.ScheduleTypes.ToString()] =
            [FilterElements.FastFilterDefaultValue, FilterElements.LimitedScheduleTypes],
        [Sections.Data.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.Queues.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.DataQueuesDetails.ToString()] =
            [
                FilterElements.RangeFilterDefaultValue, FilterElements.QueuesItemsStatusFastFilter,
                FilterElements.QueueDetailTimeFilter
            ],
        [Sections.RobotLicenses.ToString()] = [FilterElements.FastFilterDefaultValue],
        [Sections.LicenseUtilization.ToString()] =
            [FilterElements.RangeFilterDefaultValue, FilterElements.LicenseUtilizationProfessionalFilterValue],
        [nameof(AuditController.Audit)] =
            [FilterElements.RangeFilterDefaultValue, FilterElements.AuditFastFilterDefaultValue],
        ["AdminUsers"] = [FilterElements.FastFilterDefaultValue, FilterElements.Status],
        ["AdminRoles"] = [FilterElements.FastFilterDefaultValue],
        ["AdminGroups"] = [FilterElements.FastFilterDefaultValue]
    };

    public FilterFieldDefinitionProvider(IServiceProvider serviceProvider, ITableSettingsService tableSettingsService)
    {
        _serviceProvider = serviceProvider;
        _tableSettingsService = tableSettingsService;
    }

    /// <summary>
    /// Chooses the source by the camel-cased list name, so "TaskQueues" becomes "taskQueues" for
    /// the AvailableProviders lookup, while the fallback table lookup still uses the name as given.
    /// </summary>
    public async Task<List<FilterElements>> ListFastFilterFields(string listName, IMasterUser user)
    {
        if (ColumnDefinitionsProvider.AvailableProviders.TryGetValue(JsonNamingPolicy.CamelCase.ConvertName(listName),
                out var provider))
        {
            return await ListFastFilterFieldsByListNameAsync(listName, provider, user);
        }

        return await Task.FromResult(ListFastFilterFieldsByListName(listName));
    }

    public async Task<List<FilterFieldDefinitionModel>> ListCustomFilterFields(string listName)
    {
        return await Task.FromResult(ListCustomFilterFieldsByListName(listName));
    }

    /// <summary>
    /// Unlike ListFastFilterFields, this reads fast filters only from the fixed table and takes no
    /// user, so saved table settings and the private-items check do not affect its result.
    /// </summary>
    public async Task<FilterSettingsViewModel> ListFilterFields(string listName)
    {
        var fastFilterElements = ListFastFilterFieldsByListName(listName);
        var customFilterElements = ListCustomFilterFieldsByListName(listName);
        return await Task.FromResult(new FilterSettingsViewModel(fastFilterElements, customFilterElements));
    }

    private List<FilterFieldDefinitionModel> ListCustomFilterFieldsByListName(string listName)
    {
        // All registered definitions are resolved on each call; if two share a ListName, the first
        // one returned by the container wins.
        var customFilterProvider = _serviceProvider.GetServices<ICustomFilterFieldDefinition>()
            .FirstOrDefault(x => x.ListName == listName);

        var customFilterFields = customFilterProvider?.GetCustomFilterFields();
        return customFilterFields ?? [];
    }

    private List<FilterElements> ListFastFilterFieldsByListName(string listName)
    {
        // A missing key leaves fastFilters null, which is then turned into an empty list.
        _fastFilterElemets.TryGetValue(listName, out var fastFilters);
        return fastFilters ?? [];
    }

    private async Task<List<FilterElements>> ListFastFilterFieldsByListNameAsync(string listName, Type columnsProvider,
        IMasterUser user)
    {
        // A null result means no saved settings exist for this list, so the provider's default
        // fast filters are used.
        var tableSettings = await _tableSettingsService.ListTableSettingsAsync(listName);
        if (tableSettings == null)
        {
            // The mapping's values become the result. PrivateItems is then removed when
            // ShowIsPrivateFilterAsync returns false.
            var defaultFilter = FilterColumnsMapper.FastFiltersMapping(columnsProvider, defaultFilter: true);
            var userDefaultFastFilters = defaultFilter.Select(p => p.Value).ToList();
            var showDefaultIsPrivateFilter = await ShowIsPrivateFilterAsync(defaultFilter, user);
            if (!showDefaultIsPrivateFilter)
            {
                _ = userDefaultFastFilters.Remove(FilterElements.PrivateItems);
            }

            return userDefaultFastFilters;
        }

        var userFastFilters = new List<FilterElements>();
        // The full mapping is keyed by column name. An entry under the empty string is the search
        // keyword filter, and when present it is always added first.
        var fastFilters = FilterColumnsMapper.FastFiltersMapping(columnsProvider, false);
        if (fastFilters.TryGetValue(string.Empty, out var searchKeywordFilter))
        {
            userFastFilters.Add(searchKeywordFilter);
        }

        // Only columns saved as DefaultFastFilter are kept, in their saved order. Any column whose
        // name is absent from the mapping is skipped, so a stale setting for a removed column is
        // ignored.
        var userColumns = tableSettings.ColumnSettings.Where(p => p.SettingType == TableColumnSettingType.DefaultFastFilter)
            .Select(p => p.ColumnName).ToList();
        userFastFilters.AddRange(userColumns.Where(p => fastFilters.ContainsKey(p))
            .Select(p => fastFilters[p]).ToList());

        // PrivateItems, when allowed, is appended last, after the chosen columns.
        var showIsPrivateFilter = await ShowIsPrivateFilterAsync(fastFilters, user);
        if (showIsPrivateFilter)
        {
            userFastFilters.Add(FilterElements.PrivateItems);
        }

        return userFastFilters;
    }


    /// <summary>
    /// Returns true only when the mapping has a "privateItems" key (the camel-cased enum name) and
    /// the user reports using private items. The user is not queried when the key is missing.
    /// </summary>
    private static async Task<bool> ShowIsPrivateFilterAsync(Dictionary<string, FilterElements> filters, IMasterUser user)
    {
        var showIsPrivateFilter = filters.TryGetValue(JsonNamingPolicy.CamelCase.ConvertName(FilterElements.PrivateItems.ToString()), out _);
        if (showIsPrivateFilter)
        {
            showIsPrivateFilter = await user.UsesPrivateItemsAsync();
        }
        return showIsPrivateFilter;
    }
}
