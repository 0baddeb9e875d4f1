/*
 * Registers AutoMapper maps that turn Work Items list data into V2 API contract types, plus one
 * map that builds a filter from a list request through a hand-written converter. The other maps
 * rely on AutoMapper matching members by name.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.WorkItems;
using EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

namespace Master.Api.Mappings;

/// <summary>
/// AutoMapper profile for internal ViewModel → API Contract mappings (Work Items list context).
/// </summary>
public sealed class WorkItemsApiMappingProfile : Profile
{
    public WorkItemsApiMappingProfile()
    {
        // ConvertUsing hands the whole conversion to the converter, so no member-by-member mapping
        // applies to this pair.
        CreateMap<WorkItemListRequest, EVVIVIO.Master.Common.Filters.Models.Filters.WorkItemFilter>()
            .ConvertUsing(new WorkItemsFilterSetTypeConverter());

        CreateMap<WorkItemListItem, WorkItemListResponseItem>();
        CreateMap<WorkStatus, WorkStatusResponse>();

        // Lookup list item mappings
        CreateMap<WorkItemsListWorkDefinitionItem, WorkItemsListResponseWorkDefinitionItem>();
        CreateMap<WorkItemsListQueueItem, WorkItemsListResponseQueueItem>();
        CreateMap<WorkItemsListAgentItem, WorkItemsListResponseAgentItem>();
        CreateMap<WorkItemsListUserLaunchItem, WorkItemsListResponseUserLaunchItem>();
    }
}
