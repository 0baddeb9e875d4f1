/*
 * Streams the access group list for export. It runs the same row query as the paged list with skip
 * 0 and take int.MaxValue, so every row matching the filter comes back in one page. Each row is
 * yielded after its creation and modification dates are shifted by the client offset in hours.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The access group list for export: every matching row, dates in the client's time zone.
/// </summary>
public class AccessGroupsListService : IAccessGroupsListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public AccessGroupsListService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public async IAsyncEnumerable<AccessGroupListItem> StreamAsync(AccessGroupListFilter? filter, IEnumerable<ListSortingModel>? sorters, int timeZoneOffset)
    {
        var rows = await _databaseFactory.QueryAsync<AccessGroup, ListItemsResult<AccessGroupListItem>>(q =>
            AccessGroupsService.Rows(q, filter, sorters).ToPageAsync(0, int.MaxValue));
        foreach (var row in rows.Items)
        {
            // The offset is in whole hours: an offset of 3 turns a stored 09:00 into 12:00, and a
            // null modification date stays null.
            row.CreatedOn = row.CreatedOn.AddHours(timeZoneOffset);
            row.ModifiedOn = row.ModifiedOn?.AddHours(timeZoneOffset);
            yield return row;
        }
    }
}
