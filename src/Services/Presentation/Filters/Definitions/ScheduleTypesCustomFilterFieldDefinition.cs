/*
 * Describes three filter fields for the schedule types list, inside a block-scoped namespace. They
 * are the schedule type name with its FilterElements source, its schedule mode drawn from
 * ScheduleClassification, and a plain execution time field.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

using Master.Controllers;

namespace Master.Services.Presentation.Filters.Definitions
{
    public sealed class ScheduleTypesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
    {
        private readonly IStringLocalizer<ScheduleTypesController> _localizer;

        public ScheduleTypesCustomFilterFieldDefinition(IStringLocalizer<ScheduleTypesController> localizer)
        {
            _localizer = localizer;
        }

        /// <summary>
        /// Yields "ScheduleTypes".
        /// </summary>
        public string ListName => nameof(ScheduleTypesController).Replace("Controller", "");

        public List<FilterFieldDefinitionModel> GetCustomFilterFields()
        {
            // The dotted field name "ScheduleType.ScheduleMode" reaches a member beneath
            // ScheduleType, while the name field targets "ScheduleType" itself. All three field
            // names are literal strings.
            return
            [
                new FilterFieldDefinitionModel(_localizer["Name"], "ScheduleType",
                    filterType: FilterValueTypes.DateOrTime2,
                    complexforeignKey: FilterElements.ScheduleTypeNameEnabled),
                new FilterFieldDefinitionModel(_localizer["ScheduleMode"], "ScheduleType.ScheduleMode",
                    filterType: FilterValueTypes.List,
                    complexforeignKey: FilterElements.ScheduleClassification),
                new FilterFieldDefinitionModel(_localizer["ExecutionTime"],
                    "ExecutionTime")
            ];
        }
    }
}
