/*
 * Supplies the fixed custom filter fields for the "WorkQueues" list; each call builds four field
 * definitions whose labels are looked up through the injected localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class WorkQueuesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    /// <summary>
    /// Typed to the work queues controller, so label keys resolve against that controller's
    /// resources.
    /// </summary>
    private readonly IStringLocalizer<WorkQueuesController> _localizer;


    public WorkQueuesCustomFilterFieldDefinition(IStringLocalizer<WorkQueuesController> localizer)
    {
        this._localizer = localizer;
    }

    public string ListName => "WorkQueues";

    /// <summary>
    /// Returns four fields: the name field joins four FilterElements flags with bitwise OR, while
    /// two fields pass raw numeric casts for their value or element types.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // A fresh list is built per call, so labels follow the culture current at that time and
        // callers may change the list freely.
        return new List<FilterFieldDefinitionModel>
        {
            new(
                _localizer["WorkQueueName"],
                "WorkQueue",
                filterValueType: FilterValueTypes.String,
                filterElement: FilterElements.TextField | FilterElements.SelectField | FilterElements.RadioButtonField | FilterElements.Autocomplete),
            new(
                _localizer["WorkQueueType"],
                "WorkQueueType",
                filterValueType:FilterValueTypes.Array,
                filterElement: (FilterElements)65),
            new(
                _localizer["LicenseNames"],
                "Licenses",
                filterValueType:(FilterValueTypes)7,
                filterElement: (FilterElements)63),
            new(
                _localizer["AccessGroup"],
                "AccessGroup",
                filterValueType:FilterValueTypes.Array,
                filterElement: FilterElements.CheckboxButtonField | FilterElements.RadioButtonField)
        };
    }
}
