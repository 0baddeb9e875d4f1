/*
 * Registers AutoMapper maps between project template entities, view models and business models in
 * both directions; members not configured here are matched by identical names.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels;

namespace Master.Models.Mappings
{
    public class ProjectTemplatesMappingProfile : Profile
    {
        public ProjectTemplatesMappingProfile()
        {
            // A version built from the create form takes the form's Name as its template name and
            // is always marked active.
            CreateMap<ProjectTemplateViewModelCreate, ProjectTemplateVersionModel>()
                .ForMember(m => m.TemplateName, m => m.MapFrom(p => p.Name))
                .ForMember(m => m.IsActive, m => m.MapFrom(p => true));

            // The index view shows the active version as Version beside the full list of versions.
            CreateMap<RpaProjectTemplate, ProjectTemplateViewModelIndex>()
                .ForMember(m => m.Version, m => m.MapFrom(p => p.ActiveVersion))
                .ForMember(m => m.TemplateVersions, m => m.MapFrom(p => p.TemplateVersions));

            CreateMap<RpaProjectTemplate, ProjectTemplateViewModelDelete>();
            CreateMap<RpaProjectTemplateVersion, ProjectTemplateVersionViewModelTable>();

            // Index view models map back to the edit model and to the entity purely by matching
            // property names.
            CreateMap<ProjectTemplateViewModelIndex, ProjectTemplateModelEdit>();
            CreateMap<ProjectTemplateViewModelIndex, RpaProjectTemplate>();

            CreateMap<ProjectTemplateVersionViewModelIndex, ProjectTemplateVersionModel>();
            CreateMap<ProjectTemplateVersionViewModelEdit, ProjectTemplateVersionModel>();
            // TemplateName is read through the ProjectTemplate relation, while the foreign key
            // ProjectTemplateId supplies TemplateId, as in the edit and delete maps below.
            CreateMap<RpaProjectTemplateVersion, ProjectTemplateVersionModel>()
                .ForMember(m => m.TemplateId, m => m.MapFrom(p => p.ProjectTemplateId))
                .ForMember(m => m.TemplateName, m => m.MapFrom(p => p.ProjectTemplate.Name));

            CreateMap<RpaProjectTemplateVersion, ProjectTemplateVersionViewModelEdit>()
                .ForMember(m => m.TemplateId, m => m.MapFrom(p => p.ProjectTemplateId));
            CreateMap<RpaProjectTemplateVersion, ProjectTemplateVersionViewModelDelete>()
                .ForMember(m => m.TemplateId, m => m.MapFrom(p => p.ProjectTemplateId));
        }
    }
}
