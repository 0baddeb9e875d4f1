/*
 * Registers AutoMapper maps that move dependency and dependency-version data between view models,
 * business-logic models and entities. Maps from view models into models pass the text fields Tags
 * and Authors through ParseValuesString, and pass FileType through FileTypesConverter. Maps from
 * entities back to view models rebuild those text fields from the entity's tag and author link
 * collections with CreateValuesString. Members that are not configured here are matched by
 * AutoMapper's same-name convention.
 */
using AutoMapper;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;

using Master.ViewModels;
using DependencyVersion = EVVIVIO.Master.Common.Models.Entities.DependencyVersion;

namespace Master.Models.Mappings;

public class DependencyMappingProfile : Profile
{
    public DependencyMappingProfile()
    {
        CreateMap<DependencyViewModel, DependencyModel>()
            .ForMember(m => m.Tags, m => m.MapFrom(p => p.Tags.ParseValuesString()));

        // Version is mapped explicitly from the same-named source member. FileType is converted
        // rather than copied, so the source and target types of FileType can differ.
        CreateMap<DependencyViewModelCreate, DependencyModelNew>()
            .ForMember(m => m.Version, m => m.MapFrom(p => p.Version))
            .ForMember(m => m.Tags, m => m.MapFrom(p => p.Tags.ParseValuesString()))
            .ForMember(m => m.FileType, m => m.MapFrom(p => FileTypesConverter.Convert(p.FileType)));

        CreateMap<DependencyViewModelDelete, DependencyModelNew>()
            .ForMember(m => m.Tags, m => m.MapFrom(p => p.Tags.ParseValuesString()))
            .ForMember(m => m.FileType, m => m.MapFrom(p => FileTypesConverter.Convert(p.FileType)));

        CreateMap<DependencyViewModel, DependencyModel>()
            .ForMember(m => m.Tags, m => m.MapFrom(p => p.Tags.ParseValuesString()));

        // DependencyId is read from the nested Dependency's Id, so the form has to carry a
        // Dependency object for the id to be filled.
        CreateMap<DependencyVersionViewModelCreate, DependencyVersionModelNew>()
            .ForMember(m => m.Authors, m => m.MapFrom(p => p.Authors.ParseValuesString()))
            .ForMember(m => m.DependencyId, m => m.MapFrom(p => p.Dependency.Id));

        // Each tag name is reached through a link's DependencyTag. Those related objects must be
        // populated on the entity that is passed in, or the edit form gets no tag text.
        CreateMap<Dependency, DependencyViewModelEdit>()
            .ForMember(m => m.Tags, conf => conf.MapFrom(p => p.DependenciesTags.Select(p => p.DependencyTag.Name).CreateValuesString()));

        CreateMap<DependencyViewModelEdit, DependencyModelEdit>()
            .ForMember(m => m.Tags, m => m.MapFrom(p => p.Tags.ParseValuesString()));

        CreateMap<Dependency, DependencyViewModelDelete>()
            .ForMember(m => m.Tags, conf => conf.MapFrom(p => p.DependenciesTags.Select(p => p.DependencyTag.Name).CreateValuesString()));

        // These maps have no member configuration and depend entirely on matching names.
        CreateMap<Dependency, DependencyViewModel>();

        CreateMap<Dependency, DependencyDependencyVersionsViewModel>();

        // A dependency version without a license yields an empty License string instead of null.
        CreateMap<DependencyVersion, DependencyVersionViewModelEdit>()
            .ForMember(m => m.Authors, conf => conf.MapFrom(p => p.DependencyVersionsAuthors.Select(p => p.DependencyAuthor.Name).CreateValuesString()))
            .ForMember(m => m.License, conf => conf.MapFrom(p => p.License == null ? string.Empty : p.License.Name));
        // This reverses the Authors text built by the map above back into parsed values.
        CreateMap<DependencyVersionViewModelEdit, DependencyVersionModelEdit>()
            .ForMember(m => m.Authors, m => m.MapFrom(p => p.Authors.ParseValuesString()));
    }
}
