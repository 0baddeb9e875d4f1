/*
 * Defines the custom filter fields for the "Agents" list: the agent entity, its host and its agent
 * groups, with labels from the agents controller's resources.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class AgentsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AgentsController> _localizer;

    public AgentsCustomFilterFieldDefinition(IStringLocalizer<AgentsController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => "Agents";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // The first two entries match those of AgentFacadesCustomFilterFieldDefinition. The third
        // filters by agent group membership and draws its choices from the same AgentGroupName
        // source as the AgentGroups list.
        List<FilterFieldDefinitionModel> customFilters = [
            new(_localizer["Name"], nameof(EVVIVIO.Master.Common.Models.Entities.Agent), filterType: FilterValueTypes.Entity, listFilter: FilterElements.Robot),
            new(_localizer["Host"], "Host", filterType: FilterValueTypes.List, listFilter: FilterElements.Host),
            new(_localizer["AgentGroups"], "AgentGroups", filterType: FilterValueTypes.List, listFilter: FilterElements.AgentGroupName)
        ];
        return customFilters;
    }
}
