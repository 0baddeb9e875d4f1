/*
 * Registers AutoMapper conversions for work definitions and their parameters. Create and edit
 * forms become WorkDefinitionModel, with the nested parameter list converted by the parameter view
 * model map; entities fill the edit, details and delete views. Parameters move between the view
 * model, WorkParamModel and the WorkDefinitionParameter entity in both directions, and RPA
 * parameter entities map to their model.
 */
using AutoMapper;
using Master.ViewModels;
using Master.ViewModels.WorkDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings;

public class WorkDefinitionsMappingProfile: Profile
{
    public WorkDefinitionsMappingProfile()
    {
        // Copies drop-down item members by name into the access-group list item type.
        CreateMap<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem, Master.ViewModels.Utils.AccessGroupSelectListItem>();
        
        // A missing WorkQueueId becomes 1 here and in the edit map, so the business model always
        // gets a queue id; a supplied value passes through unchanged.
        CreateMap<WorkDefinitionViewModelCreate, WorkDefinitionModel>()
            .ForMember(m => m.WorkDefinitionParams, 
                opt => opt.MapFrom(p => p.WorkDefinitionParams))
            .ForMember(m => m.WorkQueueId, 
                opt => opt.MapFrom(p => p.WorkQueueId ?? 1));

        CreateMap<WorkDefinitionViewModelEdit, WorkDefinitionModel>()
            .ForMember(m => m.WorkQueueId, 
                opt => opt.MapFrom(p => p.WorkQueueId ?? 1));
        
        CreateMap<WorkDefinition, WorkDefinitionViewModelEdit>()
            .ForMember(m => m.AgentGroupIds,
                opt => opt.MapFrom(p => p.AgentGroupIds));
        
        CreateMap<WorkDefinition, WorkDefinitionViewModelDetails>()
            .ForMember(m => m.AgentGroupIds,
                opt => opt.MapFrom(p => p.AgentGroupIds));

        CreateMap<WorkDefinitionParamViewModel, WorkParamModel>();
            
        CreateMap<WorkDefinition, WorkDefinitionModel>();
            
        CreateMap<WorkDefinitionParameter, WorkParamModel>();

        CreateMap<RpaParameter, RpaParameterModel>();
            
        CreateMap<WorkParamModel, WorkDefinitionParameter>();

        CreateMap<WorkParamModel, WorkDefinitionParamViewModel>();
        
        CreateMap<WorkDefinitionParameter, WorkDefinitionParamViewModel>();
        
        CreateMap<WorkDefinition, WorkDefinitionViewModelDelete>();
    }
}
