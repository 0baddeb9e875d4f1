/*
 * Offers one custom filter, a text match on agent group name, for the list named after the
 * AgentGroups member of Sections.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class AgentGroupsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AgentGroupsController> _localizer;

    public AgentGroupsCustomFilterFieldDefinition(IStringLocalizer<AgentGroupsController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Enum ToString gives the member name, "AgentGroups", and the provider compares its listName
    /// against that string, so renaming the enum member changes the key.
    /// </summary>
    public string ListName => Sections.AgentGroups.ToString();

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        List<FilterFieldDefinitionModel> customFilters = [
            new(_localizer["Name"], nameof(AgentGroup.Name), filterType: FilterValueTypes.String, listFilter: FilterElements.AgentGroupName),
        ];
        return customFilters;
    }
}
