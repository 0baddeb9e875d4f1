/*
 * Registers AutoMapper conversions for schedulers between view models, business create and edit
 * models and the Scheduler entity, in both directions, matching members by name apart from the
 * overrides here.
 */
using AutoMapper;
using Master.ViewModels.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings;

public class ScheduleMappingProfile: Profile
{
    public ScheduleMappingProfile()
    {
        CreateMap<SchedulerViewModelCreate, SchedulerModelCreate>();
        
        CreateMap<SchedulerViewModelEdit, SchedulerModelEdit>();

        // Flattens the names of the linked work and schedule definitions into the delete view.
        CreateMap<Scheduler, SchedulerViewModelDelete>()
            .ForMember(m => m.WorkDefinitionName,
                m => m.MapFrom(p => p.WorkDefinition.Name))
            .ForMember(m => m.ScheduleDefinitionName,
                m => m.MapFrom(p => p.ScheduleDefinition.Name));

        // ScheduleType takes the whole ScheduleDefinition object, which AutoMapper converts using
        // the registered map for the destination's type.
        CreateMap<Scheduler, SchedulerModelEdit>()
            .ForMember(
                dest => dest.ScheduleType,
                opt => opt.MapFrom(src => src.ScheduleDefinition));
        
        CreateMap<ScheduleDefinition, ScheduleDefinitionModel>();

        CreateMap<SchedulerModelCreate, Scheduler>();
        
        CreateMap<SchedulerViewModelEdit, Scheduler>();
        
        CreateMap<SchedulerModelEdit, SchedulerViewModel>();
        
        CreateMap<SchedulerModelEdit, SchedulerViewModelCreate>();
        
        CreateMap<SchedulerModelEdit, SchedulerViewModelEdit>();
        
        CreateMap<SchedulerModelEdit, SchedulerViewModelDelete>();
    }
}
