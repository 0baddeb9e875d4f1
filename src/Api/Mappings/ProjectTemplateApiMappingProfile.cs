/*
 * Registers AutoMapper maps that turn project-template API requests into business-layer models and
 * filters, and turn business models back into API responses. Enums go out as their names and come
 * in by parsing names. A template's type is copied from the entity into its active version's
 * model, and the details response reads it back from there.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;
using EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

namespace Master.Api.Mappings;

public sealed class ProjectTemplateApiMappingProfile : Profile
{
    public ProjectTemplateApiMappingProfile()
    {
        // The whole conversion is handed to the custom converter instead of member-by-member
        // mapping.
        CreateMap<ProjectTemplateListRequest, ProjectTemplateListFilter>()
            .ConvertUsing(new ProjectTemplateFilterSetTypeConverter());

        CreateMap<ProjectTemplateListItem, ProjectTemplateListResponseItem>()
            .ForMember(m => m.TemplateType, m => m.MapFrom(p => p.ProjectTemplateType.ToString()))
            .ForMember(m => m.AccessGroupId, m => m.MapFrom(p => p.AccessGroup != null ? p.AccessGroup.Id : (long?)null))
            .ForMember(m => m.ActiveVersion, m => m.MapFrom(p => p.ActualVersion.ActualVersion));

        CreateMap<ProjectTemplateVersionModel, ProjectTemplateVersionApiModel>()
            .ForMember(m => m.FileType, m => m.MapFrom(p => p.FileType.ToExtensionString()));

        CreateMap<ProjectTemplateModelEdit, ProjectTemplateDetailsResponse>()
            .ForMember(m => m.ActiveVersion, m => m.MapFrom(p => p.ActiveVersion))
            .ForMember(m => m.TemplateVersions, m => m.MapFrom(p => p.TemplateVersions.OrderBy(v => v.Version)))
            .ForMember(m => m.TemplateType, m => m.MapFrom(p => p.ActiveVersion.TemplateType.ToString()));

        CreateMap<ProjectTemplateCreateRequest, ProjectTemplateModelNew>()
            .ForMember(m => m.TemplateName, m => m.MapFrom(p => p.Name))
            .ForMember(m => m.TemplateType, m => m.MapFrom(p => Enum.Parse<ProjectTemplateType>(p.TemplateType)))
            .ForMember(m => m.FileName, m => m.MapFrom(p => p.VersionFileName))
            .ForMember(m => m.Version, m => m.MapFrom(p => p.VersionNumber.ToNormalizedString()))
            .ForMember(m => m.IsActive, m => m.MapFrom(p => true));

        CreateMap<RpaProjectTemplate, ProjectTemplateModelEdit>()
            .ForMember(m => m.TemplateVersions, m => m.MapFrom(p => p.TemplateVersions))
            .ForMember(m => m.ActiveVersion, m => m.MapFrom(p => p.ActiveVersion))
            .ForPath(m => m.ActiveVersion.TemplateType, m => m.MapFrom(p => p.TemplateType));

        CreateMap<ProjectTemplateUpdateRequest, ProjectTemplateModelEdit>();

        CreateMap<ProjectTemplateVersionListItem, ProjectTemplateVersionListResponseItem>()
            .ForMember(m => m.IsActive, m => m.MapFrom(p => p.ActiveVersion));

        CreateMap<ProjectTemplateVersionModel, ProjectTemplateVersionDetailsResponse>();

        CreateMap<ProjectTemplateVersionCreateRequest, ProjectTemplateVersionModel>()
            .ForMember(m => m.Version, m => m.MapFrom(p => p.Version.ToNormalizedString()));

        CreateMap<ProjectTemplateVersionUpdateRequest, ProjectTemplateVersionModel>();
    }
}
