/*
 * Registers the role list mappings with AutoMapper: a custom converter builds the
 * request-to-filter result, and list items map by matching member names.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Roles;
using EVVIVIO.Master.Contracts.Responses.V2.Roles;

namespace Master.Api.Mappings;

public sealed class RoleApiMappingProfile : Profile
{
    public RoleApiMappingProfile()
    {
        // One converter instance, created here, serves every mapping of this pair.
        CreateMap<RoleListRequest, RolesListFilter>()
            .ConvertUsing(new RoleFilterSetTypeConverter());

        CreateMap<RolesListItem, RoleListResponseItem>();
    }
}
