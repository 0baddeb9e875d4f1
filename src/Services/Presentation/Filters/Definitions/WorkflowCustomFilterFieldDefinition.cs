/*
 * Declares the filter fields for the workflow schema list, registered under WorkflowSchemas. None
 * of its four fields passes a type argument, so each is described only by field name, value type
 * and, where given, a filter element.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkflowCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.WorkflowSchemasController> _localizer;

    public WorkflowCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.WorkflowSchemasController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkflowSchemas";

    /// <summary>
    /// The CreationDate label maps to CreatedOn, Status maps to LastStatus and AccessGroup maps to
    /// AccessGroupId, so here the label key is not the field name.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Name"], "Name", FilterValueTypes.MultiEnum, FilterElements.WorkflowSchemas),
        new FilterFieldDefinitionModel(_localizer["CreationDate"], "CreatedOn", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["Status"], "LastStatus", FilterValueTypes.Enum, FilterElements.WorkflowStates),
        new FilterFieldDefinitionModel(_localizer["AccessGroup"], "AccessGroupId", FilterValueTypes.Enum, FilterElements.AccessGroup)
    ];
}
