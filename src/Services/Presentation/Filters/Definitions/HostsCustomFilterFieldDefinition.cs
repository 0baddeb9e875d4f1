/*
 * Supplies the host, version and access group filter fields for the list keyed "Hosts", labelled
 * through the HostsController localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class HostsCustomFilterFieldDefinition(IStringLocalizer<HostsController> localizer) : ICustomFilterFieldDefinition
{
    public string ListName => "Hosts";

    /// <summary>
    /// The first two entries match HostFacades, including the SortListSelectHostFacadesHost
    /// element. Access group, however, filters on AccessGroup as an autocomplete text array.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
        new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Host"], "Host", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortListSelectHostFacadesHost),
            new(localizer["Version"], "HostVersion", null, FilterValueTypes.Text),
            new(localizer["AccessGroup"], "AccessGroup", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortDataListSelectAccessGroup)
        };
}
