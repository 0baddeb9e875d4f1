/*
 * AutoMapper profile for workflows. List requests go through WorkflowFilterSetTypeConverter. List
 * items map to response items with a textual status. Detail, create and update models map by name,
 * and run parameters go through WorkflowParameterConverter.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Workflows;
using EVVIVIO.Master.Contracts.Responses.V2.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Api.Mappings;

public sealed class WorkflowApiMappingProfile : Profile
{
    public WorkflowApiMappingProfile()
    {
        //filter profiles
        CreateMap<WorkflowListRequest, WorkflowListFilter>().ConvertUsing(new WorkflowFilterSetTypeConverter());
        CreateMap<WorkflowListItem, WorkflowListResponseItem>()
            .ForMember(d => d.Status, opt => opt.MapFrom(s => s.LastStatus.HasValue ? s.LastStatus.ToString() : string.Empty));

        CreateMap<WorkflowModelEdit, WorkflowDetailsResponse>();
        // To WorkflowModelNew and edit
        CreateMap<WorkflowCreateRequest, WorkflowModelNew>();
        // Update requests map by name onto the edit model that also feeds detail responses.
        CreateMap<WorkflowUpdateRequest, WorkflowModelEdit>();

        // Parameter Profiles
        CreateMap<WorkflowRunParameterApiItem, ActivityParameter>().ConvertUsing(new WorkflowParameterConverter());
    }
}
