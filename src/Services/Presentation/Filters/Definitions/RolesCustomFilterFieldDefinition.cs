/*
 * Gives the roles list two plain text filter fields, name and normalized name. Both are taken by
 * nameof from MasterAppRole under the Group alias and labelled through the RolesController
 * localizer.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;


using Microsoft.Extensions.Localization;

using Master.Controllers;
using Group = EVVIVIO.Master.Common.UserAuth.MasterAppRole;

namespace Master.Services.Presentation.Filters.Definitions;

public class RolesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<RolesController> _localizer;

    public RolesCustomFilterFieldDefinition(IStringLocalizer<RolesController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => nameof(RolesController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Neither field sets a filter type or FilterElements source, so both take the
        // constructor's default values.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Name"], nameof(Group.Name)),
            new FilterFieldDefinitionModel(_localizer["NormalizedName"], nameof(Group.NormalizedName)),
        ];
    }
}
