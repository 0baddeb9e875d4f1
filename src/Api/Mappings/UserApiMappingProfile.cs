/*
 * AutoMapper profile that turns API user-list requests into the internal list filter and turns
 * user list items into response items. A private type converter builds the request filter. Roles
 * and groups are rebuilt from plain name collections, while the other response members map by
 * AutoMapper's name matching.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Contracts.Requests.V2.Users;
using EVVIVIO.Master.Contracts.Responses.V2.Users;

namespace Master.Api.Mappings;

internal sealed class UserApiMappingProfile : Profile
{
    public UserApiMappingProfile()
    {
        CreateMap<UserListRequest, UserListFilter>()
            .ConvertUsing<UserListRequestUserListFilterTypeConverter>();

        CreateMap<UserListItem, UserListResponseItem>()
            .ForMember(dest => dest.UserRoles, opt => opt.MapFrom(src => src.UserRoleNames.Select(x => new UserRoleResponseItem(x)).ToList()))
            .ForMember(dest => dest.UserGroups, opt => opt.MapFrom(src => src.UserGroupNames.Select(x => new UserGroupResponseItem(x)).ToList()));
    }

    private sealed class UserListRequestUserListFilterTypeConverter : ITypeConverter<UserListRequest, UserListFilter>
    {
        public UserListFilter Convert(UserListRequest source, UserListFilter destination, ResolutionContext context)
        {
            List<FastFilterItem> fastFilterItems = [];
            List<CustomFilterItem> customFilters = [];

            // Both filter collections are handed over empty, so the search term is the only thing
            // that narrows the "Users" list.
            return new UserListFilter
            {
                ListName = "Users",
                SearchTerm = source.SearchTerm,
                FastFilters = fastFilterItems,
                CustomFilters = customFilters
            };
        }
    }
}
