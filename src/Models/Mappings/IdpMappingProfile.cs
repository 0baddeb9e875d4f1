/*
 * Registers the AutoMapper conversions used for IDP templates, template samples, processes and
 * queue items. Most pairs copy properties whose names match, while ForMember entries cover members
 * whose names differ, such as JSON text on input models going into the entity's string properties.
 * Input models become business or entity types, and entities and custom-query rows become view
 * models.
 */
using System.Linq;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using EVVIVIO.Master.IDP.Core.ViewModels;

namespace Master.Models.Mappings;

public class IdpMappingProfile : Profile
{
    public IdpMappingProfile()
    {
        #region idp templates

        // Id, Name and Description come from the nested IdpTemplate object of the input model
        // instead of its own top-level members; all other members map by matching names.
        CreateMap<IdpTemplateInputModel, IdpTemplateModel>()
            .ForMember(m => m.Id, opt => opt.MapFrom(p => p.IdpTemplate.Id))
            .ForMember(m => m.Name, opt => opt.MapFrom(p => p.IdpTemplate.Name))
            .ForMember(m => m.Description, opt => opt.MapFrom(p => p.IdpTemplate.Description));

        CreateMap<IdpTemplateSampleViewModel, IdpTemplateSample>();
        
        CreateMap<IdpTemplateSampleModel, IdpTemplateSample>();
        
        // SelectedLanguages holds LanguageOptionId values sorted by Order, so languages with Order
        // 2 (id 7) and Order 1 (id 3) become [3, 7].
        CreateMap<IdpTemplate, IdpTemplateModel>()
            .ForMember(m => m.SelectedLanguages, opt => opt.MapFrom(p => p.TemplateLanguages.OrderBy(p => p.Order).Select(p => p.LanguageOptionId)));

        CreateMap<IdpTemplate, IdpTemplateViewModel>();
        #endregion

        #region idp processes

        CreateMap<IdpProcess, IdpProcessInputModel>();

        CreateMap<IdpProcessInputModel, IdpProcess>();

        CreateMap<IdpProcess, IdpProcessInputModel>()
            .ForMember(m => m.ImageProcessingOptionsJson, opt => opt.MapFrom(p => p.ImageProcessingString));
        
        CreateMap<IdpProcessInputModel, IdpProcess>()
            .ForMember(m => m.ImageProcessingString, opt => opt.MapFrom(p => p.ImageProcessingOptionsJson));

        #endregion

        // Rows from custom queries map to view models by matching property names.
        CreateMap<EVVIVIO.Master.Common.Models.CustomQueryModels.IdpProcessCustomQueryResultItem, IdpProcessViewModel>();

        CreateMap<EVVIVIO.Master.Common.Models.CustomQueryModels.IdpQueueCustomQueryResultItem, IdpQueueItemViewModel>();

        #region idp templates samples	

        // The input model's JSON strings fill TemplateString and ImageProcessingString; the edit
        // model at the next map gets the same treatment.
        CreateMap<IdpTemplateSampleInputModel, IdpTemplateSampleModelCreate>()
            .ForMember(m => m.TemplateString, opt => opt.MapFrom(p => p.IdpTemplateStructureJson))
            .ForMember(m => m.ImageProcessingString, opt => opt.MapFrom(p => p.ImageProcessingOptionsJson));
        
        CreateMap<IdpTemplateSampleModelCreate, IdpTemplateSample>();

        CreateMap<IdpTemplateSampleInputModel, IdpTemplateSampleModelEdit>()
            .ForMember(m => m.TemplateString, opt => opt.MapFrom(p => p.IdpTemplateStructureJson))
            .ForMember(m => m.ImageProcessingString, opt => opt.MapFrom(p => p.ImageProcessingOptionsJson));

        CreateMap<IdpTemplate, IdpTemplateViewModel>();

        #endregion
    }
}
