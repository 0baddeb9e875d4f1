/*
 * Builds the role list filter from a request, carrying only its search term under the list name
 * "Roles".
 */
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Contracts.Requests.V2.Roles;

namespace Master.Api.Mappings;

public class RoleFilterSetTypeConverter : ITypeConverter<RoleListRequest, RolesListFilter>
{
    public RolesListFilter Convert(RoleListRequest source, RolesListFilter destination,
        ResolutionContext context)
    {
        // The request yields no fast filters, so FastFilters gets an empty list rather than being
        // left unset.
        var fastFilterItems = new List<FastFilterItem>();

        return new RolesListFilter
        {
            ListName = "Roles",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilterItems
        };
    }
}
