/*
 * Builds a Work Items filter from a list request, keeping only its work definition and queue ids.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Contracts.Requests.V2.WorkItems;

namespace Master.Api.Mappings;

/// <summary>
/// Converter for WorkItemsFilterSet.
/// </summary>
public class WorkItemsFilterSetTypeConverter : ITypeConverter<WorkItemListRequest, WorkItemFilter>
{
    public WorkItemFilter Convert(
        WorkItemListRequest source,
        WorkItemFilter destination,
        ResolutionContext context)
    {
        // A new instance is built every time: the passed-in destination and context go unused,
        // search is null and both filter lists start empty.
        var result = new WorkItemFilter
        {
            ListName = "workItems",
            SearchTerm = null,
            FastFilters = [],
            CustomFilters = [],
            WorkDefinitionId = source.WorkDefinitionId,
            WorkQueueId = source.WorkQueueId,
        };

        return result;
    }
}
