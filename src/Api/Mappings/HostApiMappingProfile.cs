/*
 * Maps the v2 host API request and response contracts to and from the business-layer host models
 * with AutoMapper, and builds a host list filter from a list request. List requests go through
 * HostFilterSetTypeConverter, list items are flattened from their nested Host and AccessGroup, and
 * create requests get a fresh key.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Hosts;
using EVVIVIO.Master.Contracts.Responses.V2.Hosts;

namespace Master.Api.Mappings;

public sealed class HostApiMappingProfile : Profile
{
    public HostApiMappingProfile(IUsersService userService)
    {
        // ConvertUsing hands the whole mapping to the converter, so no per-member configuration
        // applies to this pair.
        CreateMap<HostListRequest, HostFacadeListFilter>()
            .ConvertUsing(new HostFilterSetTypeConverter());

        // A null Action becomes an empty string; otherwise the enum's name is used.
        CreateMap<HostFacadeListAgentItem, HostListResponseAgentItem>()
            // Map agent action (empty if no such access right)
            .ForMember(m => m.Action, m => m.MapFrom(p => p.Action != null ? p.Action.Value.ToString() : ""));

        // List items mapping
        CreateMap<HostFacadeListItem, HostListResponseItem>()
            .ForMember(m => m.Name, m => m.MapFrom(p => p.Host.Name))
            .ForMember(m => m.IsConnected, m => m.MapFrom(p => p.Host.IsConnect))
            // Map AccessGroup 
            .ForMember(m => m.AccessGroupId, m => m.MapFrom(p => p.AccessGroup != null ? (long?)p.AccessGroup.Id : null))
            // Map Agents counts
            .ForMember(m => m.ConnectedAgentsCount, m => m.MapFrom(p => p.Host.ConnectedAgentsCount))
            .ForMember(m => m.Agents, m => m.MapFrom(p => p.Agents))
            .ForMember(m => m.MaxAgentsCount, m => m.MapFrom(p => p.Host.MaxAgentsCount));

        CreateMap<HostModelEdit, HostDetailsResponse>();

        // A new Guid is generated on every mapping, so mapping the same request twice yields two
        // different keys.
        CreateMap<HostCreateRequest, HostModelNew>()
            .ForMember(m => m.Key, m => m.MapFrom(p => Guid.NewGuid()));

        CreateMap<HostUpdateRequest, HostModelEdit>();
    }
}

public class HostFilterSetTypeConverter : ITypeConverter<HostListRequest, HostFacadeListFilter>
{
    public HostFacadeListFilter Convert(HostListRequest source, HostFacadeListFilter destination, ResolutionContext context)
    {
        // No fast filters are ever added, so the filter receives an empty list rather than null.
        var fastFilter = new List<FastFilterItem>();
        var customFilters = new List<CustomFilterItem>();


        // Custom filter for access group
        if (source.AccessGroupId != null)
        {
            // For example, AccessGroupId 42 yields a numeric IsEqualTo filter on "AccessGroup.Id"
            // with Value "42"; a null id adds no filter.
            customFilters.Add(new CustomFilterItem { FieldId = "AccessGroup.Id", Value = source.AccessGroupId.Value.ToString(), ValueType = FilterValueTypes.Number, FilterElement = FilterElements.IsEqualTo });
        }

        // The list name is always "Hosts", and SearchTerm is passed on unchanged, including null.
        HostFacadeListFilter hostFacadeList = new()
        {
            ListName = "Hosts",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilter,
            CustomFilters = customFilters
        };
        return hostFacadeList;
    }
}
