/*
 * Lists six filter fields for the schedulers list, labelled through the SchedulersController
 * localizer. There is an active flag of Boolean type with a BooleanValue source, and a numeric
 * author time zone offset. Four more fields are each tied to a FilterElements source: work
 * definitions, workflows, schedule definitions and access groups.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

using EFWorkDefinitionSchedule = EVVIVIO.Master.Common.Models.Entities.Scheduler;
using Master.Controllers;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class SchedulersCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<SchedulersController> _localizer;

    public SchedulersCustomFilterFieldDefinition(IStringLocalizer<SchedulersController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Yields "Schedulers".
    /// </summary>
    public string ListName => nameof(SchedulersController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // IsActive and AuthorTimeZoneOffset come by nameof from Scheduler under the
        // EFWorkDefinitionSchedule alias; the other field names are literals. For the workflow
        // entry the label key is "WorkflowDefinition", but the field name is "WorkflowSchema", so
        // the two cannot be assumed to match.
        return
        [
            new FilterFieldDefinitionModel(_localizer["IsActive"], nameof(EFWorkDefinitionSchedule.IsActive),
                filterType: FilterValueTypes.Boolean, complexforeignKey: FilterElements.BooleanValue),
            new FilterFieldDefinitionModel(_localizer["WorkDefinition"], "WorkDefinition",
                filterType: FilterValueTypes.DateOrTime2, complexforeignKey: FilterElements.WorkDefinitions),
            new FilterFieldDefinitionModel(_localizer["WorkflowDefinition"], "WorkflowSchema",
                filterType: FilterValueTypes.DateOrTime2, complexforeignKey: FilterElements.Workflows),
            new FilterFieldDefinitionModel(_localizer["ScheduleDefinition"], "ScheduleDefinition",
                filterType: FilterValueTypes.DateOrTime2, complexforeignKey: FilterElements.ScheduleDefinition),
            new FilterFieldDefinitionModel(_localizer["AuthorTimeZoneOffset"],
                nameof(EFWorkDefinitionSchedule.AuthorTimeZoneOffset), filterType: FilterValueTypes.Number),
            new FilterFieldDefinitionModel(_localizer["AccessGroup"], "AccessGroup", filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.AccessGroups)
        ];
    }
}
