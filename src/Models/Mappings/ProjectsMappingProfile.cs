/*
 * Registers AutoMapper maps between the project, project-version and work-definition types used by
 * view models, business-logic models and entities. Most maps rely on AutoMapper's same-name member
 * matching, and explicit ForMember rules cover renamed members, nested values flattened to one
 * field, and constants. The profile needs a user service at construction, and it queries that
 * service only when a version model is mapped to a table row.
 */
using AutoMapper;
using Master.ViewModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Mappings;

public class ProjectsMappingProfile : Profile
{
    public ProjectsMappingProfile(IUsersService userService)
    {
        // Name feeds ProjectName and Id feeds ProjectId. IsActive is set to true whatever the
        // source holds.
        CreateMap<ProjectViewModelCreate, ProjectVersionModel>()
            .ForMember(m => m.ProjectName, opt => opt.MapFrom(p => p.Name))
            .ForMember(m => m.IsActive, opt => opt.MapFrom(p => true))
            .ForMember(m => m.ProjectId, opt => opt.MapFrom(p => p.Id));

        // Matches the version-model map above but sets no ProjectId.
        CreateMap<ProjectViewModelCreate, ProjectModelNew>()
            .ForMember(m => m.ProjectName, opt => opt.MapFrom(p => p.Name))
            .ForMember(m => m.IsActive, opt => opt.MapFrom(p => true));


        // Flattens the nested project, status and access-group objects into single display values.
        CreateMap<WorkDefinitionListItem, WorkDefinitionViewModelTable>()
            .ForMember(m => m.ProjectName, opt => opt.MapFrom(p => p.Project.Name))
            .ForMember(m => m.Status, opt => opt.MapFrom(p => p.Status.Status))
            .ForMember(m => m.AccessGroupName, opt => opt.MapFrom(p => p.AccessGroup.Name));

        // ActiveVersion fills Version because the two members have different names.
        CreateMap<RpaProject, ProjectViewModelIndex>()
            .ForMember(m => m.Version, opt => opt.MapFrom(p => p.ActiveVersion))
            .ForMember(m => m.ProjectVersions, opt => opt.MapFrom(p => p.ProjectVersions));

        // Builds the pair from Id and Name through the constructor, since a KeyValuePair's members
        // cannot be set after it is made.
        CreateMap<WorkDefinitionListItem, KeyValuePair<long, string>>()
            .ConstructUsing(x => new KeyValuePair<long, string>(x.Id, x.Name));

        CreateMap<ProjectModelEdit, ProjectViewModelDelete>()
            .ForMember(m => m.DependentWorkDefinitions, opt => opt.MapFrom(p => p.DependentWorkDefinitions));

        CreateMap<RpaProjectVersion, ProjectVersionViewModelTable>();

        CreateMap<ProjectViewModelIndex, ProjectModelEdit>()
            .ForMember(m => m.AccessGroupId, opt => opt.MapFrom(p => p.AccessGroupId));
        CreateMap<ProjectViewModelIndex, RpaProject>();

        CreateMap<ProjectVersionViewModelIndex, ProjectVersionModel>();
        CreateMap<RpaProjectVersion, ProjectVersionViewModelIndex>();

        // Copies the parent project's Id, Name and AccessGroupId onto the flat version model.
        CreateMap<RpaProjectVersion, ProjectVersionModel>()
            .ForMember(m => m.ProjectId, opt => opt.MapFrom(p => p.Project.Id))
            .ForMember(m => m.ProjectName, opt => opt.MapFrom(p => p.Project.Name))
            .ForMember(m => m.AccessGroupId, opt => opt.MapFrom(p => p.Project.AccessGroupId));

        CreateMap<ProjectVersionModelNew, ProjectVersionViewModelIndex>();
        CreateMap<ProjectVersionModelNew, ProjectVersionViewModelCreate>();

        CreateMap<ProjectVersionModel, ProjectVersionViewModelIndex>();
        CreateMap<ProjectVersionModel, ProjectVersionViewModelEdit>();
        CreateMap<ProjectVersionViewModelEdit, ProjectVersionModel>();
        CreateMap<RpaProjectVersion, ProjectVersionViewModelDelete>();

        CreateMap<ProjectVersionModel, ProjectVersionViewModelDelete>();

        CreateMap<RpaProject, ProjectModelEdit>()
            .ForMember(m => m.AccessGroupName, opt => opt.MapFrom(p => p.AccessGroup.Name))
            .ForMember(m => m.ProjectVersions, opt => opt.MapFrom(p => p.ProjectVersions));

        // Looks up the user by the CreatedBy value and shows that user's UserName, or null when no
        // user is found. GetUser runs twice for each found user.
        CreateMap<ProjectVersionModel, ProjectVersionViewModelTable>()
            .ForMember(m => m.CreatedBy, opt => opt.MapFrom(p => userService.GetUser(p.CreatedBy) != null
                ? userService.GetUser(p.CreatedBy).UserName : null));

        // The source member DependentWorkDefinitions is spelled differently from
        // DependedWorkDefinitions, so name matching alone would leave it unset.
        CreateMap<ProjectModelEdit, ProjectViewModelIndex>()
            .ForMember(m => m.Version, opt => opt.MapFrom(p => p.ActiveVersion))
            .ForMember(m => m.ProjectVersions, opt => opt.MapFrom(p => p.ProjectVersions))
            .ForMember(m => m.DependedWorkDefinitions, opt => opt.MapFrom(p => p.DependentWorkDefinitions));
    }
}
