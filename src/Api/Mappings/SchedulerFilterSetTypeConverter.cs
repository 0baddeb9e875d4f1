/*
 * Turns a scheduler list request into the generic filter model for the "Schedulers" list, copying
 * the search term and expressing an optional access group as a custom filter.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.Schedulers;

namespace Master.Api.Mappings;

public class SchedulerFilterSetTypeConverter : ITypeConverter<SchedulerListRequest, SchedulerListFilter>
{
    public SchedulerListFilter Convert(SchedulerListRequest source, SchedulerListFilter destination, ResolutionContext context)
    {
        // Nothing adds to this list, so the filter always carries empty fast filters.
        var fastFilters = new List<FastFilterItem>();
        var customFilters = new List<CustomFilterItem>();

        if (source.AccessGroupId.HasValue)
        {
            // For AccessGroupId 42, this entry targets field "AccessGroup" with string value "42"
            // as a numeric choice-list filter.
            customFilters.Add(
                new CustomFilterItem
                {
                    FieldId = nameof(SchedulerListFilter.AccessGroup),
                    ValueType = FilterValueTypes.Number,
                    FilterElement = FilterElements.ChoiceList,
                    Value = source.AccessGroupId.Value.ToString(),
                });
        }

        return
            new SchedulerListFilter()
            {
                ListName = "Schedulers",
                SearchTerm = source.SearchTerm,

                FastFilters = fastFilters,
                CustomFilters = customFilters
            };
    }
}
