/*
 * Registers AutoMapper maps for filter sets, items and fast items. View models map to
 * business-logic models, and those models map to entities, all by name matching.
 */
using AutoMapper;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.FilterSets;
using EVVIVIO.Master.Common.Models.Entities;

using Master.ViewModels.FilterSets;

namespace Master.Models.Mappings;

public class FilterSetMappingProfile : Profile
{
    public FilterSetMappingProfile()
    {
        // Full namespaces are needed because the entities and the view models both define
        // FilterSet, FilterSetItem and FilterSetFastItem.
        CreateMap<FilterSetModel, EVVIVIO.Master.Common.Models.Entities.FilterSet>();

        CreateMap<FilterSetItemModel, EVVIVIO.Master.Common.Models.Entities.FilterSetItem>();

        CreateMap<FilterSetFastItemModel, EVVIVIO.Master.Common.Models.Entities.FilterSetFastItem>();

        CreateMap<Master.ViewModels.FilterSets.FilterSet, FilterSetModel>();

        CreateMap<Master.ViewModels.FilterSets.FilterSetItem, FilterSetItemModel>();

        CreateMap<Master.ViewModels.FilterSets.FilterSetFastItem, FilterSetFastItemModel>();
    }
}
