/*
 * Supplies the custom filter fields for the "AccessGroups" list: a single text filter on the
 * access group name, labelled through the access-groups controller's resources.
 * FilterFieldDefinitionProvider uses this class when the requested list name equals ListName
 * exactly.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public class AccessGroupCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AccessGroupsController> _localizer;

    public AccessGroupCustomFilterFieldDefinition(IStringLocalizer<AccessGroupsController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => "AccessGroups";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // A new list is built on every call, so a caller may change the returned list without
        // affecting later calls.
        var customFilters = new List<FilterFieldDefinitionModel>()
        {
            new(_localizer["Name"], nameof(AccessGroup.Name), filterType: FilterValueTypes.String),
        };
        return customFilters;
    }
}
