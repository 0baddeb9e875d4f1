/*
 * Type converter that builds the workflow list filter from a list request. It copies the search
 * term and adds an access-group custom filter only when an access group id is supplied.
 */
using System.Collections.Generic;
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.Workflows;

namespace Master.Api.Mappings;

public class WorkflowFilterSetTypeConverter : ITypeConverter<WorkflowListRequest, WorkflowListFilter>
{
    public WorkflowListFilter Convert(WorkflowListRequest source, WorkflowListFilter destination, ResolutionContext context)
    {
        List<FastFilterItem> fastFilterItems = [];
        List<CustomFilterItem> customFilters = [];

        // A request without AccessGroupId adds no custom filter, so the list is not restricted by
        // access group.
        if (source.AccessGroupId.HasValue)
        {
            // The Guid is stored as text and tagged with FilterValueTypes.Guid, so the filter's
            // consumer knows how to read it back.
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "AccessGroupId",
                ValueType = FilterValueTypes.Guid,
                FilterElement = FilterElements.accessGroupIdFilterDropDown,
                Value = source.AccessGroupId.Value.ToString()
            });
        }

        return new WorkflowListFilter
        {
            ListName = "WorkflowSchemas",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilterItems,
            CustomFilters = customFilters
        };
    }
}
