/*
 * Supplies the six filter fields for the list keyed "EventSubscriptions". Unlike the other
 * definitions here, it reads labels through the SharedResource localizer instead of a
 * controller-specific one, and no entry passes a type.
 */
using Master.Shared;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class EventSubscriptionCustomFilterFieldDefinition(IStringLocalizer<SharedResource> localizer)
    : ICustomFilterFieldDefinition
{
    public string ListName => "EventSubscriptions";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Name and Author use autocomplete text arrays. Event type, handler type and access group
        // use FilterValueTypes.Period with a select element, and Description is the only entry
        // without a FilterElements value.
        var fields = new List<FilterFieldDefinitionModel>
        {
            new(localizer["Name"], "Name", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.EventSubscriptionSelectName),
            new(localizer["Description"], "Description", null, FilterValueTypes.Text),
            new(localizer["Author"], "Author", null, FilterValueTypes.TextArrayWithAutoComplete, FilterElements.SortListSelectEventSubscriptionAuthor),
            new(localizer["EventType"], "EventType", null, FilterValueTypes.Period, FilterElements.EventSubscriptionSelectEventType),
            new(localizer["HandlerType"], "HandlerType", null, FilterValueTypes.Period, FilterElements.EventSubscriptionSelectHandlerType),
            new(localizer["AccessGroup"], "AccessGroup", null, FilterValueTypes.Period, FilterElements.SortDataListSelectAccessGroup),
        };
        return fields;
    }
}
