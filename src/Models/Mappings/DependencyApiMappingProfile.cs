/*
 * Registers AutoMapper conversions between the dependency API and view models and the
 * business-logic models. Tag and author strings are converted with ParseValuesString, and the flat
 * version fields of a new dependency are gathered into a nested version model. The other maps copy
 * members whose names match.
 */
using Master.ApiModels;
using Master.ViewModels;

using AutoMapper;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Models.QueueServiceModels;

namespace Master.Models.Mappings;

public class DependencyApiMappingProfile : Profile
{
  public DependencyApiMappingProfile()
  {
    // The source's flat Version, License and Authors become one nested DependencyVersionModelNew,
    // with Authors parsed the same way as in the maps below.
    _ = CreateMap<DependencyNew, DependencyModelNew>()
      .ForMember(m => m.Tags, p => p.MapFrom(p => p.Tags.ParseValuesString()))
      .ForMember(m => m.Version, p =>
        p.MapFrom(p => new DependencyVersionModelNew
        {
          Version = p.Version,
          License = p.License,
          Authors = p.Authors.ParseValuesString()
        }));

    // This reverse map has no custom members, so it copies only members whose names match.
    _ = CreateMap<DependencyModelNew, DependencyNew>();

    _ = CreateMap<DependencyNew, DependencyVersionModelNew>()
      .ForMember(m => m.Authors, p => p.MapFrom(p => p.Authors.ParseValuesString()));

    _ = CreateMap<DependencyVersionNew, DependencyVersionModelNew>()
      .ForMember(m => m.Authors, p => p.MapFrom(p => p.Authors.ParseValuesString()));

    _ = CreateMap<DependenciesListModel, DependenciesList>()
      .ForMember(m => m.Dependencies, p => p.MapFrom(p => p.Dependencies));

    _ = CreateMap<DependencySummaryModel, DependencySummary>();

    _ = CreateMap<DependencyVersionsModel, DependencyVersionsList>()
      .ForMember(m => m.Versions, p => p.MapFrom(p => p.Versions));

    _ = CreateMap<DependencyVersionModel, DependencyVersion>();

    _ = CreateMap<Models.ApiModels.Queues.PushDraftElementToQueueRequest, PushDraftQueueItemModel>();
  }
}
