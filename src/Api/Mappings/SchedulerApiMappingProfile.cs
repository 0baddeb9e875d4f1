/*
 * AutoMapper maps between scheduler API contracts and business-logic scheduler models. List
 * requests become list filters through a separate converter. List items become response items with
 * nested references reduced to small API models. Create, update and details types map by matching
 * member names.
 */
using AutoMapper;
using Master.Api.Mappings;
using Master.ApiModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Schedulers;
using EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

namespace Master.Api.Mappings;

public sealed class SchedulerApiMappingProfile : Profile
{
    public SchedulerApiMappingProfile()
    {
        // ConvertUsing hands the whole conversion to the converter, so no member-by-member mapping
        // applies to this pair.
        CreateMap<SchedulerListRequest, SchedulerListFilter>()
            .ConvertUsing(new SchedulerFilterSetTypeConverter());

        // A missing work or workflow definition maps to null rather than an empty item. The
        // schedule mode enum is sent as its name string. The (long?) cast gives the access-group
        // conditional a nullable type, so a missing group yields null.
        CreateMap<SchedulerListItem, SchedulerListResponseItem>()
            .ForMember(m => m.WorkDefinition, m => m.MapFrom(p =>
                p.WorkDefinition != null ? new IdNameApiItemModel(p.WorkDefinition.Id, p.WorkDefinition.Name) : null))
            .ForMember(m => m.WorkflowDefinition, m => m.MapFrom(p =>
                p.WorkflowDefinition != null ? new IdNameApiItemModel(p.WorkflowDefinition.Id, p.WorkflowDefinition.Name) : null))
            .ForMember(m => m.ScheduleDefinition, m => m.MapFrom(p =>
                new SchedulerListScheduleDefinitionItemApiModel
                {
                    Id = p.ScheduleDefinition.Id,
                    Name = p.ScheduleDefinition.Name,
                    ScheduleMode = p.ScheduleDefinition.ScheduleMode.ToString()
                }))
            .ForMember(m => m.AccessGroupId, m => m.MapFrom(p => p.AccessGroup != null ? (long?)p.AccessGroup.Id : null));

        CreateMap<SchedulerModelEdit, SchedulerDetailsResponse>();

        CreateMap<SchedulerCreateRequest, SchedulerModelCreate>();
        CreateMap<SchedulerUpdateRequest, SchedulerModelEdit>();
    }
}
