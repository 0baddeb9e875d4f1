/*
 * Supplies three filter fields (host, version and access group) for the list keyed "HostFacades",
 * labelled through the HostFacadesController localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class HostFacadesCustomFilterFieldDefinition(IStringLocalizer<HostFacadesController> localizer) : ICustomFilterFieldDefinition
{
    public string ListName => "HostFacades";

    /// <summary>
    /// The expression body builds a new list on each call. The access group entry targets the
    /// dotted path AccessGroup.Id, while the Hosts definition uses AccessGroup.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
        new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Host"], "Host", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortListSelectHostFacadesHost),
            new(localizer["Version"], "HostVersion", null, FilterValueTypes.Text),
            new(localizer["AccessGroup"], "AccessGroup.Id", null, FilterValueTypes.Period, FilterElements.SortDataListSelectAccessGroup)
        };
}
