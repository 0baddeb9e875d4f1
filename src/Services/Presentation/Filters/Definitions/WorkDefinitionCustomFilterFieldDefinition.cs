/*
 * Declares the filter fields for the work-definition list, registered under the literal name
 * WorkDefinitions rather than a Sections value. Every field passes an entity or enum type
 * alongside the value type and filter element. Labels are resolved through the
 * WorkDefinitionsController localizer whenever the list is built.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkDefinitionCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.WorkDefinitionsController> _localizer;

    public WorkDefinitionCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.WorkDefinitionsController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => "WorkDefinitions";

    /// <summary>
    /// Label keys do not always match field names: the Task label filters the Work field, and
    /// TaskQueue filters WorkQueue. RelatedAgentGroupIds is the only MultiEnumList field, while
    /// Status and AccessGroup use Enum rather than MultiEnum.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Task"], "Work", typeof(WorkDefinition), FilterValueTypes.MultiEnum, FilterElements.Task),
        new FilterFieldDefinitionModel(_localizer["AgentGroup"], "RelatedAgentGroupIds", typeof(AgentGroup), FilterValueTypes.MultiEnumList, FilterElements.AgentGroups),
        new FilterFieldDefinitionModel(_localizer["Project"], "Project", typeof(RpaProject), FilterValueTypes.MultiEnum, FilterElements.Projects),
        new FilterFieldDefinitionModel(_localizer["TaskQueue"], "WorkQueue", typeof(WorkQueue), FilterValueTypes.MultiEnum, FilterElements.TaskQueue),
        new FilterFieldDefinitionModel(_localizer["Status"], "Status", typeof(WorkStatus), FilterValueTypes.Enum, FilterElements.WorkStatus),
        new FilterFieldDefinitionModel(_localizer["AccessGroup"], "AccessGroup", typeof(AccessGroup), FilterValueTypes.Enum, FilterElements.AccessGroup),
    ];
}
