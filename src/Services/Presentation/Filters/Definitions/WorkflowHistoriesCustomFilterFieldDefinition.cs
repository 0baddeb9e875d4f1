/*
 * Declares the filter fields for the workflow-history list, registered under WorkflowHistories.
 * The workflow contracts namespace supplies WorkflowStartTypes and WorkflowStatuses, which are
 * passed as the types for the StartType and Status Enum filters. Labels come from the
 * WorkflowHistoriesController localizer on every call.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkflowHistoriesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.WorkflowHistoriesController> _localizer;

    public WorkflowHistoriesCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.WorkflowHistoriesController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkflowHistories";

    /// <summary>
    /// The Name label filters the WorkflowSchema field, using the same WorkflowSchemas element as
    /// the schema list, and the Message label filters Comment. StartTime and EndTime are separate
    /// DateTime fields, while Period adds an Enum filter built on PeriodOptions.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Name"], "WorkflowSchema", FilterValueTypes.MultiEnum, FilterElements.WorkflowSchemas),
        new FilterFieldDefinitionModel(_localizer["StartType"], "StartType", typeof(WorkflowStartTypes), FilterValueTypes.Enum, FilterElements.WorkflowStartTypes),
        new FilterFieldDefinitionModel(_localizer["Status"], "Status", typeof(WorkflowStatuses), FilterValueTypes.Enum, FilterElements.WorkflowStates),
        new FilterFieldDefinitionModel(_localizer["StartTime"], "StartTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["EndTime"], "EndTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["Message"], "Comment", FilterValueTypes.String),
        new FilterFieldDefinitionModel(_localizer["Period"], "Period", typeof(Period), FilterValueTypes.Enum, FilterElements.PeriodOptions),
    ];
}
