/*
 * Lists roles for the screens, and streams the whole list for exports. Both paths share one query:
 * it maps roles to list items, applies search and filters, and sorts by Name by default.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The role list: filtered, sorted and paged in the database.
/// </summary>
public class RoleListService : IRoleListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public RoleListService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task<ListItemsResult<RolesListItem>> ListAsync(RolesListFilter? filters, ListSortingModel[] sorters, int skip, int take) =>
        _databaseFactory.QueryAsync<MasterAppRole, ListItemsResult<RolesListItem>>(q =>
            Rows(q, filters, sorters).ToPageAsync(skip, take));

    /// <summary>
    /// Asks for a single page of int.MaxValue rows, so every matching role is loaded before the
    /// first one is yielded.
    /// </summary>
    public async IAsyncEnumerable<RolesListItem> StreamAsync(RolesListFilter? filters, ListSortingModel[] sorters)
    {
        var rows = await _databaseFactory.QueryAsync<MasterAppRole, ListItemsResult<RolesListItem>>(q =>
            Rows(q, filters, sorters).ToPageAsync(0, int.MaxValue));
        foreach (var row in rows.Items)
        {
            yield return row;
        }
    }

    /// <summary>
    /// Projects first, so search, filter and sort work on list item properties rather than on the
    /// role entity.
    /// </summary>
    private static IQueryable<RolesListItem> Rows(IQueryable<MasterAppRole> roles, RolesListFilter? filters, ListSortingModel[] sorters) => roles
        .Select(r => new RolesListItem { Id = r.Id, Name = r.Name!, NormalizedName = r.NormalizedName! })
        .SearchAll(filters).Filter(filters)
        .Sort(sorters, nameof(RolesListItem.Name));
}
