/*
 * Defines AutoMapper conversions from project template entities and their versions into API data
 * objects, filling defaults for missing relations and flagging the active version once mapping is
 * done.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Master.ApiModels;
using EVVIVIO.Master.Common.Models.Entities;
namespace Master.Models.Mappings
{
    public class ProjectTemplatesApiMappingProfile : Profile
    {
        public ProjectTemplatesApiMappingProfile()
        {
            // Each entity version is converted by the version map below; a template with no
            // versions gets ActiveVersionId 0, and AccessGroupName is empty when there is no
            // access group.
            CreateMap<RpaProjectTemplate, ProjectTemplateApiData>()
                .ForMember(m => m.AccessGroupName,
                    m => m.MapFrom(p => p.AccessGroup != null ? p.AccessGroup.Name : string.Empty))
                .ForMember(m => m.TemplateVersions,
                    m => m.MapFrom(p => p.TemplateVersions.Any() ? p.TemplateVersions : new List<RpaProjectTemplateVersion>()))
                .ForMember(m => m.ActiveVersionId, m => m.MapFrom(p => p.TemplateVersions.Any() ? p.ActiveVersion.Id : 0))
                .AfterMap((a, b) =>
                {
                    // AfterMap runs after the members are filled, so the mapped versions already
                    // exist; SingleOrDefault throws if two of them share the source's
                    // ActiveVersionId.
                    var activeVersion = b.TemplateVersions.SingleOrDefault(b1 => b1.Id == a.ActiveVersionId);
                    if (activeVersion != null)
                        activeVersion.IsActual = true;
                });

            CreateMap<RpaProjectTemplateVersion, ProjectTemplateVersionApiData>()
                .ForMember(m => m.FileSize, 
                    m => m.MapFrom(p => p.Size));
        }
    }
}
