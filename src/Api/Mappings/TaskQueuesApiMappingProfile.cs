/*
 * AutoMapper maps that turn work queue list items into task queue API models and project one
 * queue-item projection onto two API item shapes.
 */
using AutoMapper;
using Master.Api.Mappings;
using Master.ApiModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Api.Mappings;

public sealed class TaskQueuesApiMappingProfile : Profile
{
    public TaskQueuesApiMappingProfile()
    {
        // Renames work-queue members to task-queue names, narrows Id to int, lifts new and
        // processing counts out of the nested State, and maps a missing access group to null.
        CreateMap<WorkQueueListItem, TaskQueueApiModel>()
            .ForMember(dest => dest.Id, opt => opt.MapFrom(src => (int)src.Id))
            .ForMember(dest => dest.TaskQueueName, opt => opt.MapFrom(src => src.WorkQueueName))
            .ForMember(dest => dest.NewItemsCount, opt => opt.MapFrom(src => src.State.NewElementsCount))
            .ForMember(dest => dest.ProcessingItemsCount, opt => opt.MapFrom(src => src.State.ProcessingElementsCount))
            .ForMember(dest => dest.AccessGroupId, opt => opt.MapFrom(src => src.AccessGroup != null ? (long?)src.AccessGroup.Id : null));

        CreateMap<TaskQueueItemModelApiProjection, TaskQueueItemApiModel>();
        CreateMap<TaskQueueItemModelApiProjection, TaskQueueItemTaskInfoApiModel>();
    }
}
