/*
 * Converts an agent list request into the facade list filter for the "Agents" list. The search
 * term passes through unchanged, and an optional access group id becomes a foreign-key custom
 * filter. The fast filter list is always empty.
 */
using AutoMapper;
using EVVIVIO.Master.Contracts.Requests.V2.Agents;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Api.Mappings;

public class AgentFilterSetTypeConverter : ITypeConverter<AgentListRequest, AgentFacadeListFilter>
{
    public AgentFacadeListFilter Convert(AgentListRequest source, AgentFacadeListFilter destination, ResolutionContext context)
    {
        var fastFilters = new List<FastFilterItem>();
        var customFilters = new List<CustomFilterItem>();

        // With no access group id, the custom filter list is still set, but empty rather than
        // null.
        if (source.AccessGroupId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "AccessGroup.Id",
                ValueType = FilterValueTypes.GuidList,
                FilterElement = FilterElements.ForeignKey,
                Value = source.AccessGroupId.Value.ToString()
            });
        }

        return new AgentFacadeListFilter
        {
            ListName = "Agents",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilters,
            CustomFilters = customFilters
        };
    }
}
