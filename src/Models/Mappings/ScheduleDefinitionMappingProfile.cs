/*
 * Registers AutoMapper conversions between the ScheduleDefinition entity, its business create and
 * edit models, and its view models, matching members by name except DependentSchedulers.
 */
using AutoMapper;
using Master.ViewModels.ScheduleTypes;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings;

public class ScheduleDefinitionMappingProfile: Profile
{
    public ScheduleDefinitionMappingProfile()
    {
        CreateMap<ScheduleDefinition, ScheduleDefinitionViewModel>();

        CreateMap<ScheduleDefinitionViewModel, ScheduleDefinitionModelCreate>();
        
        CreateMap<ScheduleDefinitionViewModel, ScheduleDefinitionModelEdit>();
        
        CreateMap<ScheduleDefinitionModelCreate, ScheduleDefinition>();
                
        CreateMap<ScheduleDefinition, ScheduleTypeViewModelDelete>();
        
        // Each linked scheduler becomes one entry keyed by its Id, with the same Id as text, so
        // Ids 4 and 9 give {4: "4", 9: "9"}; ToDictionary throws if two schedulers share an Id.
        CreateMap<ScheduleDefinition, ScheduleDefinitionModelEdit>()
            .ForMember(m => m.DependentSchedulers, 
                opt => opt.MapFrom(p => p.Schedulers.ToDictionary(k => k.Id, v => v.Id.ToString())));
        
        CreateMap<ScheduleDefinitionModelEdit, ScheduleDefinitionViewModel>();

        CreateMap<ScheduleDefinitionModelEdit, ScheduleDefinitionViewModelCreate>();
        
        CreateMap<ScheduleDefinitionModelEdit, ScheduleDefinitionViewModelEdit>();
        
        CreateMap<ScheduleDefinitionModelEdit, ScheduleTypeViewModelDelete>();
    }
}
