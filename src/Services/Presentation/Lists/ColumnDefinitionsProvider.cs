/*
 * Builds client-side column definitions for named lists by reflecting over the row type registered
 * for each name in AvailableProviders. PrepareDefinitions turns each public instance property into
 * a ColumnDefinitionModel with a localized title and width adjustments. PrepareCsvDefinition turns
 * the visible properties into CSV headers. ToJavascript serializes groups of definitions into one
 * script variable. Both Prepare methods validate the list name before touching the shared map.
 */
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Master.Services.Presentation.WebIntegrations;
using Master.Shared;

using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Services.Presentation.Lists;

internal sealed class ColumnDefinitionsGroup
{
    public string Name { get; set; }

    public List<ColumnDefinitionModel> Definitions { get; set; } = [];
}

internal static class ColumnDefinitionsGroupExtensions
{
    private const string CLIENT_VAR_NAME = $"tabulatorColumnDefinitions";

    /// <summary>
    /// Emits var tabulatorColumnDefinitions = {"listA":[...],"listB":[...]}; by filling an
    /// ExpandoObject's dictionary view, which the serializer writes as a JSON object. The
    /// camel-case policy renames the definition properties but not dictionary keys, so group names
    /// appear exactly as given. A repeated group name overwrites the earlier one, and null
    /// definition properties are omitted.
    /// </summary>
    internal static string ToJavascript(this IEnumerable<ColumnDefinitionsGroup> columnDefinitions)
    {
        var sb = new StringBuilder();

        sb.Append($"var {CLIENT_VAR_NAME} = ");

        dynamic data = new ExpandoObject();
        var asDict = (IDictionary<string, object>)data;

        foreach (var group in columnDefinitions)
        {
            asDict[group.Name] = group.Definitions;
        }

        var serializationOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        var str = JsonSerializer.Serialize(data, serializationOptions);

        sb.Append(str);
        sb.Append(';');

        return sb.ToString();
    }
}

internal static class ColumnDefinitionsProvider
{
    /// <summary>
    /// Maps a list name to the row type whose properties define its columns. Lookups are exact and
    /// case-sensitive. Several names share one type, for example logs and workItemLogs, so those
    /// lists get identical columns.
    /// </summary>
    public static readonly Dictionary<string, Type> AvailableProviders = new()
    {
        {"admin", typeof(AdminListItem) },
        {"logs", typeof(WorkItemLogListItem) },
        {"warehouseSettings", typeof(WarehouseSettingsViewModelListItem) },
        {"dependencies", typeof(DependencyListItem) },
        {"dependencyVersions", typeof(DependencyVersionListItem) },
        {"userGroups", typeof(UserGroupListItem) },
        {"agentGroups", typeof(AgentGroupListItem) },

        {"queues", typeof(DataQueueListItem) },
        {"queueItems", typeof(DataQueueDetailsListItem) },
        {"projects", typeof(ProjectListItem) },
        {"robotLicenses", typeof(RobotListItem) },
        {"audit", typeof(AuditListItem) },
        {"agents", typeof(AgentListItem) },
        {"agentFacades", typeof(AgentFacadeListItem) },
        {"agentsMonitoring", typeof(AgentListItem) },
        {"adminHistory", typeof(AdminHistoryListItem) },
        {"schedulers", typeof(SchedulerListItem) },
        {"scheduleTypes", typeof(ScheduleDefinitionListItem) },
        {"rpaParameters", typeof(RpaParameterListItem) },
        {"hosts", typeof(HostListItem) },
        {"hostFacades", typeof(HostFacadeListItem) },
        {"projectVersions", typeof(ProjectVersionListItem) },

        { "workDefinitions", typeof(WorkDefinitionUiListItem) },
        { "workQueues", typeof(WorkQueueListItem) },
        { "workItems", typeof(WorkItemListItem) },
        { "workItemLogs", typeof(WorkItemLogListItem) },
        { "workflowSchemas", typeof(WorkflowListItem) },
        { "workflowHistories", typeof(WorkflowHistoryListItem) },
        { "workflowLogs", typeof(WorkflowLogListItem) },
        { "roles", typeof(RolesListItem) },
        {"projectTemplates", typeof(ProjectTemplateListItem) },
        { "projectTemplateVersions", typeof(ProjectTemplateVersionListItem) },
        { "idpTemplates", typeof(IdpTemplateListItem) },
        { "idpProcesses", typeof(IdpProcessListItem) },
        { "licenseUtilization", typeof(LicenseUtilizationListItem) },
        { "accessGroups", typeof(AccessGroupListItem) },
        { "userGroupFacades", typeof(UserGroupFacadesListItem) },
        { "nugetDependencies", typeof(NugetDependencyListItem) },
        { "nugetDependencyVersions", typeof(NugetDependencyVersionListItem) },
        { "eventTypes", typeof(EventTypeListItem) },
        { "eventSubscriptions", typeof(EventSubscriptionListItem) },
        { "eventLogs", typeof(EventLogListItem) },
        { "mailAccounts", typeof(MailAccountListItem) }
    };

    /// <summary>
    /// Resolves to the property name ServiceField; that column gets a capped width and is excluded
    /// from CSV headers.
    /// </summary>
    public const string ServiceField = nameof(AdminListItem.ServiceField);
    private const int ServiceFieldMaxWidth = 140;

    /// <summary>
    /// Every public instance property of the row type must carry a ColumnDefinitionAttribute,
    /// otherwise First throws InvalidOperationException. The field is the camel-cased property
    /// name. The title comes from the controller localizer, falling back to the shared localizer
    /// when the controller one returns the key unchanged, which is its not-found result.
    /// </summary>
    public static List<ColumnDefinitionModel> PrepareDefinitions(string listName, IStringLocalizer localizer, IStringLocalizer sharedLocalizer)
    {
        ValidateProvider(listName);

        var result = AvailableProviders[listName]
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(propertyInfo =>
            {
                var defaultColumn = ColumnDefinitionModel.CreateDefault(
                    listName,
                    JsonNamingPolicy.CamelCase.ConvertName(propertyInfo.Name),
                    localizer[propertyInfo.Name] != propertyInfo.Name ? localizer[propertyInfo.Name] : sharedLocalizer[propertyInfo.Name],
                    propertyInfo.GetCustomAttributes(false).First(a => a is ColumnDefinitionAttribute) as IColumnDefinition);

                // Date-like columns are fixed at 135 and stop growing, but only while MinWidth is
                // still 100. A column whose attribute sets another minimum keeps its own sizing.
                if (IsDateColumn(propertyInfo) && defaultColumn.MinWidth == 100)
                {
                    defaultColumn.Width = 135;
                    defaultColumn.MinWidth = 135;
                    defaultColumn.MaxWidth = 135;
                    defaultColumn.WidthGrow = null;
                }

                if (propertyInfo.Name == ServiceField)
                {
                    defaultColumn.MaxWidth = ServiceFieldMaxWidth;
                }

                return defaultColumn;
            })
            .ToList();

        return result;
    }

    /// <summary>
    /// Produces headers in property order, skipping ServiceField and any property whose definition
    /// is null or not Visible. sharedLocalizer may be null, in which case a missing controller
    /// resource falls back straight to the property name.
    /// </summary>
    public static List<CsvColumnDefinitionModel> PrepareCsvDefinition(string listName, IStringLocalizer localizer, IStringLocalizer sharedLocalizer = null)
    {
        ValidateProvider(listName);

        var result = AvailableProviders[listName]
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(propertyInfo =>
            {
                if (propertyInfo.Name == ServiceField)
                {
                    return false;
                }

                var defaultColumn = propertyInfo.GetCustomAttributes(false).First(a => a is ColumnDefinitionAttribute) as IColumnDefinition;                
                return defaultColumn?.Visible is true;
            })
            .Select(propertyInfo =>
            {
                // A {Property}Short resource wins. For a property Amount the order is AmountShort,
                // then Amount from the controller resources, then from the shared resources, then
                // the literal Amount.
                var fieldNameShort = localizer.GetString($"{propertyInfo.Name}Short");
                var fieldName = (localizer[propertyInfo.Name] != propertyInfo.Name ? 
                    localizer[propertyInfo.Name].Value : 
                    sharedLocalizer?[propertyInfo.Name]?.Value) ?? propertyInfo.Name;

                var header = fieldNameShort.ResourceNotFound ? fieldName : fieldNameShort.Value;

                var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType!;

                // Only DateTime and DateTime? get the suffix, so Created becomes Created (UTC);
                // DateTimeOffset headers stay unchanged.
                if(type == typeof(DateTime))
                {
                    header = $"{header} (UTC)";
                }

                return new CsvColumnDefinitionModel(header);
            })
            .ToList();

        return result;
    }

    /// <summary>
    /// A property counts as a date column when its type, with Nullable unwrapped, is DateTime or
    /// DateTimeOffset. It also counts when its ColumnSettingsAttribute requests a date-picker fast
    /// filter, whatever its type.
    /// </summary>
    private static bool IsDateColumn(PropertyInfo propertyInfo)
    {
        var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
        if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
        {
            return true;
        }

        var settingsAttribute = propertyInfo.GetCustomAttribute<ColumnSettingsAttribute>(false);
        if (settingsAttribute == null)
        {
            return false;
        }

        var isFastFilterDateTime = settingsAttribute.FastFilter == FilterElements.DatePicker;

        return isFastFilterDateTime;
    }

    /// <summary>
    /// Throws ArgumentException for a null, empty or unregistered name, before the dictionary
    /// indexer could throw KeyNotFoundException.
    /// </summary>
    private static void ValidateProvider(string listName)
    {
        if (string.IsNullOrEmpty(listName) || !AvailableProviders.ContainsKey(listName))
        {
            throw new ArgumentException("List name is not defined or not registered");
        }
    }
}
