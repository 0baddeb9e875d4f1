/*
 * Supplies the filter fields for the list keyed "queueItems", with labels read through the
 * QueueItemsController localizer. GetCustomFilterFields returns fifteen field descriptions in
 * display order. Some entries pass an entity or enum type, such as DataQueueItem, QueueItemStatus,
 * QueueItemPriority or QueueItemErrorType. Five entries pass a FilterElements value.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class DataQueueDetailsCustomFilterFieldDefinition(IStringLocalizer<QueueItemsController> localizer)
    : ICustomFilterFieldDefinition
{
    public string ListName => "queueItems";

    /// <summary>
    /// Returns a new list on each call, with every label localized at the moment of the call.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Several label keys differ from their field names: CurrentRetryAmount maps to
        // CurrentRetryNumber, DeadlineTime to DeadlineDate, PostponeTime to PostponeDate and
        // ErrorMessage to ErrorComment. A resource key can therefore be renamed without touching
        // the field name, and the reverse.
        var fields = new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Id"], "Id", typeof(DataQueueItem), FilterValueTypes.NumberType),
            new(localizer["Status"], "Status", typeof(QueueItemStatus), FilterValueTypes.Period, FilterElements.QueueItemSelectStatus),
            new(localizer["Priority"], "Priority", typeof(QueueItemPriority), FilterValueTypes.Period, FilterElements.QueueItemSelectPriority),
            new(localizer["CurrentRetryAmount"], "CurrentRetryNumber", null, FilterValueTypes.NumberType),
            new(localizer["Period"], "Period", null, FilterValueTypes.Period, FilterElements.SortRecordDatePeriod),
            new(localizer["QueueItemUpdatePeriod"], "UpdateTime", null, FilterValueTypes.Period, FilterElements.QueueItemSelectUpdatePeriod),
            new(localizer["DeadlineTime"], "DeadlineDate", null, FilterValueTypes.Date),
            new(localizer["PostponeTime"], "PostponeDate", null, FilterValueTypes.Date),
            new(localizer["CreationTime"], "CreationTime", null, FilterValueTypes.Date),
            new(localizer["UpdateTime"], "UpdateTime", null, FilterValueTypes.Date),
            new(localizer["ProcessEndTime"], "ProcessEndTime", null, FilterValueTypes.Date),
            new(localizer["Comment"], "Comment", null, FilterValueTypes.Text),
            new(localizer["Reference"], "Reference", null, FilterValueTypes.Text),
            new(localizer["ErrorType"], "ErrorType", typeof(QueueItemErrorType), FilterValueTypes.Period, FilterElements.QueueItemSelectErrorType),
            new(localizer["ErrorMessage"], "ErrorComment", null, FilterValueTypes.Text),
        };
        return fields;
    }
}
