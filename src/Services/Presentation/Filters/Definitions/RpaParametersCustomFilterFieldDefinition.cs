/*
 * Supplies five filter fields for the RPA parameters list, labelled through the
 * RpaParametersController localizer. They are a numeric id, a key and a type each tied to their
 * own FilterElements source, a plain value field, and an access group with AccessGroups choices.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

using EFOrchestratorParameter = EVVIVIO.Master.Common.Models.Entities.RpaParameter;
using Master.Controllers;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class RpaParametersCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<RpaParametersController> _localizer;

    public RpaParametersCustomFilterFieldDefinition(IStringLocalizer<RpaParametersController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// A fixed literal, not derived from the controller name as most other definitions here are.
    /// </summary>
    public string ListName => "rpaParameters";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // "Id" and "AccessGroup" are literal field names. Key, Type and Value come by nameof from
        // RpaParameter under the EFOrchestratorParameter alias, so renaming those properties
        // updates these names.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Id"], "Id",filterType: FilterValueTypes.Number),
            new FilterFieldDefinitionModel(_localizer["Key"], nameof(EFOrchestratorParameter.Key),
                filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.ParameterKey),
            new FilterFieldDefinitionModel(_localizer["Type"], nameof(EFOrchestratorParameter.Type),
                filterType: FilterValueTypes.List,
                complexforeignKey: FilterElements.ParameterType),
            new FilterFieldDefinitionModel(_localizer["Value"], nameof(EFOrchestratorParameter.Value)),
            new FilterFieldDefinitionModel(_localizer["AccessGroup"], "AccessGroup",
                filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.AccessGroups),
        ];
    }
}
