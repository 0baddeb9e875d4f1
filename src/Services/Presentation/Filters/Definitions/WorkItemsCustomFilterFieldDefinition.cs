/*
 * Declares the eleven filter fields for the work-item list, registered under the literal name
 * WorkItems. The using for Master.Controllers lets the localizer be typed by WorkItemsController
 * without qualification. Labels are fetched from that localizer each time GetCustomFilterFields
 * runs.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkItemsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<WorkItemsController> _localizer;

    public WorkItemsCustomFilterFieldDefinition(IStringLocalizer<WorkItemsController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkItems";

    /// <summary>
    /// Three separate DateTime fields cover entry, last start and process end, and AgentVersion is
    /// a plain String filter with no type or element. The Queue label maps to the DataQueue field.
    /// UserLaunch is a MultiEnum filter over AspUserViewModel fed by the Users element. Period and
    /// StartType are Enum filters backed by PeriodOptions and StartypeOptions.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["WorkDefinition"], "WorkDefinition", typeof(WorkDefinition), FilterValueTypes.MultiEnum, FilterElements.Task),  
        new FilterFieldDefinitionModel(_localizer["Queue"], "DataQueue", typeof(DataQueue), FilterValueTypes.MultiEnum, FilterElements.Queue),  
        new FilterFieldDefinitionModel(_localizer["Agent"], "Agent", typeof(Agent), FilterValueTypes.MultiEnum, FilterElements.Agent), 
        new FilterFieldDefinitionModel(_localizer["AgentVersion"], "AgentVersion",  FilterValueTypes.String),
        new FilterFieldDefinitionModel(_localizer["WorkStatus"], "WorkStatus", typeof(WorkStatus), FilterValueTypes.Enum, FilterElements.WorkStatus),
        new FilterFieldDefinitionModel(_localizer["EntryTime"], "EntryTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["LastStartTime"], "LastStartTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["ProcessEndTime"], "ProcessEndTime", FilterValueTypes.DateTime),
        new FilterFieldDefinitionModel(_localizer["Period"], "Period", typeof(Period), FilterValueTypes.Enum, FilterElements.PeriodOptions),
        new FilterFieldDefinitionModel(_localizer["StartType"], "StartType", typeof(StartType), FilterValueTypes.Enum,  FilterElements.StartypeOptions),
        new FilterFieldDefinitionModel(_localizer["UserLaunch"], "UserLaunch", typeof(AspUserViewModel), FilterValueTypes.MultiEnum,  FilterElements.Users),
    ];
}
