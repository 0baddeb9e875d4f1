/*
 * Declares the filter fields for the workflow log list, registered under WorkflowLogs.
 * WorkflowSchema comes from the workflow core data models and is the only entity type passed;
 * Period is the only other field with a type argument. Labels are resolved through the
 * WorkflowLogsController localizer each time the list is built.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Workflows.Core.Data.Models;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkflowLogsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.WorkflowLogsController> _localizer;

    public WorkflowLogsCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.WorkflowLogsController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkflowLogs";

    /// <summary>
    /// ProcessName labels the WorkflowSchema field, User labels UserId and BlockName labels
    /// ActivityName. ActivityName is a String filter yet still names the Blocks element, and
    /// StartType here passes no type, unlike the history list.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["ProcessName"], "WorkflowSchema", typeof(WorkflowSchema), FilterValueTypes.MultiEnum, FilterElements.WorkflowSchemas),
        new FilterFieldDefinitionModel(_localizer["User"], "UserId", FilterValueTypes.MultiEnum, FilterElements.Users),
        new FilterFieldDefinitionModel(_localizer["StartType"], "StartType", FilterValueTypes.Enum, FilterElements.WorkflowStartTypes),
        new FilterFieldDefinitionModel(_localizer["StartTime"], "StartTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["EndTime"], "EndTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["BlockName"], "ActivityName", FilterValueTypes.String, FilterElements.Blocks),
        new FilterFieldDefinitionModel(_localizer["Period"], "Period", typeof(Period), FilterValueTypes.Enum, FilterElements.PeriodOptions),
        new FilterFieldDefinitionModel(_localizer["Comment"], "Comment", FilterValueTypes.String),
    ];
}
