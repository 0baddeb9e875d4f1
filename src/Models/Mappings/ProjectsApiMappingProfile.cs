/*
 * Maps stored projects and their versions to API data, resolving version authors through the
 * injected users service.
 */
using Master.ApiModels;
using Microsoft.IdentityModel.Tokens;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;

namespace Master.Models.Mappings;

public class ProjectsApiMappingProfile : AutoMapper.Profile
{
	public ProjectsApiMappingProfile(IUsersService usersService)
	{
		_ = CreateMap<EVVIVIO.Master.Common.Models.Entities.RpaProject, ProjectApiData>()
		   .ForMember(m => m.AccessGroupName, m => m.MapFrom(p => p.AccessGroup != null ? p.AccessGroup.Name : string.Empty))
		   .ForMember(m => m.ProjectVersions, m => m.MapFrom(p => p.ProjectVersions.Any() ? p.ProjectVersions : (ICollection<EVVIVIO.Master.Common.Models.Entities.RpaProjectVersion>)new List<EVVIVIO.Master.Common.Models.Entities.RpaProjectVersion>()))
		   .ForMember(m => m.ActiveVersionId, m => m.MapFrom(p => p.ActiveVersionId))
		   .AfterMap((a, b, _) =>
		   {
			   // A project with no version yet (added on the projects screen) has no active version to mark.
			   var actual = b.ProjectVersions.SingleOrDefault(b1 => b1.Id == a.ActiveVersionId);
			   // SingleOrDefault throws if two versions share the active id. When no version
			   // matches, none is marked.
			   if (actual != null)
			   {
				   actual.IsActual = true;
			   }
		   });

		_ = CreateMap<EVVIVIO.Master.Common.Models.Entities.RpaProjectVersion, ProjectVersionApiData>()
		   .ForMember(m => m.FileSize, m => m.MapFrom(p => p.Size))
		   .ForMember(m => m.CreatedBy, m => m.MapFrom(p => usersService.GetUser(p.CreatedBy) != null ? usersService.GetUser(p.CreatedBy) : null))
		   .ForMember(m => m.ModifiedBy, m => m.MapFrom(p => usersService.GetUser(p.ModifiedBy) != null ? usersService.GetUser(p.ModifiedBy) : null));
	}
}
