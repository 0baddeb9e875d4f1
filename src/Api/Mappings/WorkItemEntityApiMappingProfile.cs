/*
 * Lets an entity read by id be mapped to the list-row shape, and through that row to the API
 * response item.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

namespace Master.Api.Mappings;

/// <summary>
/// A work item read by id (the entity) answers in the shape of its list row, as the list service builds it.
/// </summary>
public sealed class WorkItemEntityApiMappingProfile : Profile
{
    public WorkItemEntityApiMappingProfile()
    {
        // Nested items pair the entity's foreign key ids with names taken from its navigations. A
        // null Agent gives a null Agent item, the time fields are renamed, and ServiceField keeps
        // its default.
        CreateMap<WorkItem, WorkItemListItem>()
            .ForMember(d => d.WorkDefinition, o => o.MapFrom(s => new WorkItemsListWorkDefinitionItem { Id = s.WorkDefinitionId, Name = s.WorkDefinition.Name }))
            .ForMember(d => d.Queue, o => o.MapFrom(s => new WorkItemsListQueueItem { Id = s.WorkQueueId, Name = s.WorkQueue.Name }))
            .ForMember(d => d.Agent, o => o.MapFrom(s => s.Agent == null ? null : new WorkItemsListAgentItem { Id = s.Agent.Id, Name = s.Agent.Name }))
            .ForMember(d => d.UserLaunch, o => o.MapFrom(s => new WorkItemsListUserLaunchItem { Id = s.UserLaunchId, Name = s.UserLaunchName }))
            .ForMember(d => d.EntryTime, o => o.MapFrom(s => s.CreationTime))
            .ForMember(d => d.LastStartTime, o => o.MapFrom(s => s.ExecutionStartTime))
            .ForMember(d => d.ProcessEndTime, o => o.MapFrom(s => s.ExecutionEndTime))
            .ForMember(d => d.ServiceField, o => o.Ignore());
        // Two steps: the entity goes to WorkItemListItem by the map above, then that row goes to
        // WorkItemListResponseItem, so an item read by id matches its list row.
        CreateMap<WorkItem, WorkItemListResponseItem>()
            .ConvertUsing((s, _, context) => context.Mapper.Map<WorkItemListResponseItem>(context.Mapper.Map<WorkItemListItem>(s)));
    }
}
