/*
 * Lists the custom filter fields for the "AgentFacades" list: the agent entity, its host and its
 * access group, with labels from the agent-facades controller's resources.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class AgentFacadesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AgentFacadesController> _localizer;

    public AgentFacadesCustomFilterFieldDefinition(IStringLocalizer<AgentFacadesController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => "AgentFacades";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // The Name label filters on the key "Agent", which is what the nameof yields, as an Entity
        // pick from the Robot source. The access group is matched by its Guid under the dotted
        // path "AccessGroup.Id".
        List<FilterFieldDefinitionModel> customFilters = [
            new(_localizer["Name"], nameof(EVVIVIO.Master.Common.Models.Entities.Agent), filterType: FilterValueTypes.Entity, listFilter: FilterElements.Robot),
            new(_localizer["Host"], "Host", filterType: FilterValueTypes.List, listFilter: FilterElements.Host),
            new(_localizer["AccessGroup"], "AccessGroup.Id", filterType: FilterValueTypes.Guid, listFilter: FilterElements.AccessGroup)
        ];
        return customFilters;
    }
}
