/*
 * Defines AutoMapper maps between the project and project-version API contracts and the
 * business-logic models. List requests go through a custom converter that builds a filter object.
 * Models map back to responses, with file types turned into extension strings and version numbers
 * normalized to strings. Maps without explicit members rely on AutoMapper's name matching.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.Projects;
using EVVIVIO.Master.Contracts.Responses.V2.Projects;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Api.Mappings;

public sealed class ProjectApiMappingProfile : Profile
{
    public ProjectApiMappingProfile()
    {
        // The request is not mapped by member names; the converter below builds the whole filter,
        // so any new request field needs handling there.
        CreateMap<ProjectListRequest, ProjectListFilter>()
            .ConvertUsing(new ProjectFilterSetTypeConverter());

        CreateMap<ProjectListItem, ProjectListResponseItem>()
            .ForMember(m => m.AccessGroupId, opts => opts.MapFrom(p => p.AccessGroup != null ? (long?)p.AccessGroup.Id : null))
            .ForMember(m => m.ActiveVersion, opts =>
                opts.MapFrom(p => p.ActualVersion.ActualVersion));

        CreateMap<ProjectVersionModel, ProjectVersionApiModel>()
            .ForMember(m => m.FileType, opts => opts.MapFrom(p => p.FileType.ToExtensionString()));

        CreateMap<ProjectModelEdit, ProjectDetailsResponse>()
            .ForMember(m => m.ActiveVersion, opts =>
                opts.MapFrom(p => p.ActiveVersion))
            .ForMember(m => m.ProjectVersions, opts =>
                opts.MapFrom(p =>
                    p.ProjectVersions.OrderBy(v => v.Version).ToList()));

        CreateMap<ProjectCreateRequest, ProjectModelNew>()
            .ForMember(m => m.ProjectName, opts => opts.MapFrom(p => p.Name))
            .ForMember(m => m.EntryPoint, opts => opts.MapFrom(p => p.VersionEntryPoint))
            .ForMember(m => m.Version, opts => opts.MapFrom(p => p.VersionNumber.ToNormalizedString()))
            .ForMember(m => m.IsActive, opts => opts.MapFrom(p => true));
        CreateMap<ProjectUpdateRequest, ProjectModelEdit>();

        CreateMap<ProjectVersionListItem, ProjectVersionListResponseItem>()
            .ForMember(m => m.IsActive, opts => opts.MapFrom(p => p.ActiveVersion));

        CreateMap<ProjectVersionModel, ProjectVersionDetailsResponse>()
            .ForMember(m => m.FileType, opts => opts.MapFrom(p => p.FileType.ToExtensionString()));

        CreateMap<ProjectVersionCreateRequest, ProjectVersionModel>()
            .ForMember(m => m.Version, opts => opts.MapFrom(p => p.Version.ToNormalizedString()));

        CreateMap<ProjectVersionUpdateRequest, ProjectVersionModel>();
    }
}


public class ProjectFilterSetTypeConverter : ITypeConverter<ProjectListRequest, ProjectListFilter>
{
    public ProjectListFilter Convert(ProjectListRequest source, ProjectListFilter destination, ResolutionContext context)
    {
        var fastFilters = new List<FastFilterItem>();
        var customFilters = new List<CustomFilterItem>();

        // The access group filter is added only when an id is given, so the custom filter list
        // ends up with zero or one entry; the number is passed as text, tagged as a number-typed
        // dropdown.
        if (source.AccessGroupId.HasValue)
        {
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "AccessGroupId",
                ValueType = FilterValueTypes.Number,
                FilterElement = FilterElements.Dropdown,
                Value = source.AccessGroupId.Value.ToString()
            });
        }

        // FastFilters is always empty here, and ListName ties the filter to the Projects list.
        return new ProjectListFilter
        {
            ListName = "Projects",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilters,
            CustomFilters = customFilters
        };
    }
}
