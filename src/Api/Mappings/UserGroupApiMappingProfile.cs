/*
 * AutoMapper profile for user groups covering three mappings. List requests become a filter
 * through a private converter instance. Create requests become UserGroup entities, with admin ids
 * expanded into admin records. Both the entity and the list view model map by name onto the same
 * list response item.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Contracts.Requests.V2.UserGroups;
using EVVIVIO.Master.Contracts.Responses.V2.UserGroups;

namespace Master.Api.Mappings;

public sealed class UserGroupApiMappingProfile : Profile
{
    public UserGroupApiMappingProfile()
    {
        CreateMap<UserGroupListRequest, UserGroupsListFilter>()
            .ConvertUsing(new UserGroupsListRequestUserGroupsListFilterConverter());

        CreateMap<UserGroupCreateRequest, UserGroup>()
            .ForMember(usg => usg.Name, opt => opt.MapFrom(u => u.Name))
            .ForMember(usg => usg.Description, opt => opt.MapFrom(u => u.Description))
            .ForMember(usg => usg.UsePrivateItems, opt => opt.MapFrom(u => u.UsePrivateItems))
            .ForMember(usg => usg.UserGroupAdmins, opt => opt.MapFrom(u => u.UserGroupAdmins.Select(adminId => new UserGroupAdmin
            {
                UserId = adminId
            }).ToList()));

        // The entity and the list view model both map to UserGroupListResponseItem by matching
        // member names, so renaming a member on either source silently drops that value.
        CreateMap<UserGroup, UserGroupListResponseItem>();
        CreateMap<UserGroupListItem, UserGroupListResponseItem>();
    }

    private sealed class UserGroupsListRequestUserGroupsListFilterConverter : ITypeConverter<UserGroupListRequest, UserGroupsListFilter>
    {
        public UserGroupsListFilter Convert(UserGroupListRequest source, UserGroupsListFilter destination, ResolutionContext context)
        {
            List<FastFilterItem> fastFilterItems = [];
            List<CustomFilterItem> customFilters = [];

            // The filter is named "UserGroups" and carries only the search term. The fast and
            // custom filter lists stay empty.
            return new UserGroupsListFilter
            {
                ListName = "UserGroups",
                SearchTerm = source.SearchTerm,
                FastFilters = fastFilterItems,
                CustomFilters = customFilters
            };
        }
    }
}
