/*
 * Supplies the two filter fields for the list keyed "queues": a queue name with autocomplete,
 * typed as DataQueue, and an access group typed as AccessGroup, both labelled through the
 * QueuesController localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class DataQueuesCustomFilterFieldDefinition(IStringLocalizer<QueuesController> localizer)
    : ICustomFilterFieldDefinition
{
    public string ListName => "queues";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // The AccessGroup label filters on the AccessGroupId field, not on a field named
        // AccessGroup as the hosts and event subscription definitions do.
        var fields = new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Name"], "Name", typeof(DataQueue), FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortDataListSelectQueue),
            new(localizer["AccessGroup"], "AccessGroupId", typeof(AccessGroup), FilterValueTypes.TextArray, FilterElements.SortDataListSelectAccessGroup)
        };
        return fields;
    }
}
