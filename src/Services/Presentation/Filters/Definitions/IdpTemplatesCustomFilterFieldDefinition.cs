/*
 * Supplies two filter fields, name and access group, for the list keyed "IdpTemplates", labelled
 * through the IdpTemplatesController localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class IdpTemplatesCustomFilterFieldDefinition(IStringLocalizer<IdpTemplatesController> localizer) : ICustomFilterFieldDefinition
{
    public string ListName => "IdpTemplates";

    /// <summary>
    /// The access group entry has the same shape as in the Hosts definition: field AccessGroup, an
    /// autocomplete text array and the SortDataListSelectAccessGroup element.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
        new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Name"], "Name", null, FilterValueTypes.Text, FilterElements.IdpTemplatesName),
            new(localizer["AccessGroup"], "AccessGroup", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortDataListSelectAccessGroup)
        };
}
