/*
 * Declares the filter fields for the work-item log list, registered under the literal name
 * WorkItemLogs. Labels are looked up through the WorkItemLogsController localizer on each call.
 * The seven fields mix enum, entity, date, text and numeric value types.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkItemLogsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.WorkItemLogsController> _localizer;

    public WorkItemLogsCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.WorkItemLogsController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkItemLogs";

    /// <summary>
    /// Level passes the fully qualified EVVIVIO.Master.Common.Models.LogLevel type, so that exact
    /// type is used whatever else is in scope. Time, Message and WorkItemId supply no type or
    /// filter element. WorkDefinition, Project and Agent use the same Task, Projects and Agent
    /// elements as the work-item list.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Level"], "Level", typeof(EVVIVIO.Master.Common.Models.LogLevel), FilterValueTypes.Enum, FilterElements.LogLevel),
        new FilterFieldDefinitionModel(_localizer["Time"], "Time",FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["Message"], "Message", FilterValueTypes.String),
        new FilterFieldDefinitionModel(_localizer["WorkDefinition"], "WorkDefinition", typeof(WorkDefinition), FilterValueTypes.MultiEnum, FilterElements.Task),
        new FilterFieldDefinitionModel(_localizer["Project"], "Project", typeof(RpaProject), FilterValueTypes.MultiEnum, FilterElements.Projects),
        new FilterFieldDefinitionModel(_localizer["Agent"], "Agent", typeof(Agent), FilterValueTypes.MultiEnum, FilterElements.Agent),
        new FilterFieldDefinitionModel(_localizer["WorkItemId"], "WorkItemId", FilterValueTypes.Number),
    ];
}
