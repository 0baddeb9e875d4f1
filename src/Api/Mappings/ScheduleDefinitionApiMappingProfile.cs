/*
 * Registers the AutoMapper maps between schedule definition API contracts and business models.
 * Schedule modes travel as text in the API and as the ScheduleMode enum inside. The details map
 * writes the enum name, and the create and update maps parse it back. List requests go through a
 * custom converter that builds the list filter, created once here since it needs no services.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.SchedulerDefinitions;
using EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;

namespace Master.Api.Mappings;

public sealed class ScheduleDefinitionApiMappingProfile : Profile
{        
    public ScheduleDefinitionApiMappingProfile()
    {
        CreateMap<ScheduleDefinitionListRequest, ScheduleDefinitionListFilter>().ConvertUsing(new ScheduleDefinitionFilterSetTypeConverter());
        CreateMap<ScheduleDefinitionListItem, ScheduleDefinitionListResponseItem>();

        CreateMap<ScheduleDefinitionModelEdit, ScheduleDefinitionDetailsResponse>()
            .ForMember(m => m.ScheduleMode, p => p.MapFrom(m => m.ScheduleMode.ToString()));

        CreateMap<ScheduleDefinitionCreateRequest, ScheduleDefinitionModelCreate>()
            .ForMember(m => m.ScheduleMode, p => p.MapFrom(m => Enum.Parse<ScheduleMode>(m.ScheduleMode)));

        CreateMap<ScheduleDefinitionUpdateRequest, ScheduleDefinitionModelEdit>()
            .ForMember(m => m.ScheduleMode, p => p.MapFrom(m => Enum.Parse<ScheduleMode>(m.ScheduleMode)));
    }
}

public class ScheduleDefinitionFilterSetTypeConverter : ITypeConverter<ScheduleDefinitionListRequest, ScheduleDefinitionListFilter>
{
    public ScheduleDefinitionListFilter Convert(ScheduleDefinitionListRequest source, ScheduleDefinitionListFilter destination, ResolutionContext context)
    {
        var fastFilters = new List<FastFilterItem>();

        var customFilters = new List<CustomFilterItem>();

        // Only the search term is taken from the request, and both filter lists stay empty, so the
        // list is filtered by search term alone.
        var result = new ScheduleDefinitionListFilter
        {
            ListName = "ScheduleDefinitions",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilters,
            CustomFilters = customFilters
        };

        return result;
    }
}
