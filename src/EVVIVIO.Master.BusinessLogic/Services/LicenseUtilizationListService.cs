/*
 * Lists robot licence utilizations for a grid, restricted to licences the current user may see,
 * filtered by licence ids and a search term, sorted, paged and shifted into the client's local
 * time. ListAsync builds the whole query inside one QueryAsync call and counts the total on the
 * filtered but unpaged query. StreamAsync reuses ListAsync in fixed batches, so both paths share
 * the same filtering, sorting and time conversion.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The uses of the robot licences the user may see, newest first; times in the client's time zone
/// (<c>timeZoneOffset</c> in minutes, UTC minus local, as browsers give it).
/// </summary>
public class LicenseUtilizationListService : ILicenseUtilizationListService
{
    /// <summary>
    /// Maps the column names the client sorts by, compared without case, to the entity property
    /// paths Sort uses.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["LicenseName"] = "RobotLicense.Name",
        ["LicenseUID"] = "RobotLicense.LicenseUid",
        ["WorkDefentionName"] = "WorkDefinition.Name",
        ["UserID"] = "UserId",
        ["LicenseRequester"] = "LicenseRequester",
        ["UtilizeStartTime"] = "UtilizeStartTime",
        ["UtilizeEndTime"] = "UtilizeEndTime",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public LicenseUtilizationListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<LicenseUtilizationListItem>> ListAsync(LicenseUtilizationListFilter? filter,
        IEnumerable<ListSortingModel>? sorters, int timeZoneOffset, int skip, int take)
    {
        // Admins get null here, which skips the access-group filter below.
        var groupIds = _user.IsAdmin ? null : await _user.GetAccessGroupIdsAsync();
        return await _database.QueryAsync<LicenseUtilization, ListItemsResult<LicenseUtilizationListItem>>(async query =>
        {
            if (groupIds != null)
            {
                // Licences with no access group are visible to everyone; others only when their
                // group is among the user's.
                query = query.Where(u => u.RobotLicense.AccessGroupId == null || groupIds.Contains(u.RobotLicense.AccessGroupId.Value));
            }

            // Ids from the quick filter and from the RobotLicense filter are combined; an empty
            // list means no licence restriction.
            var licenseIds = filter.FastIds(FilterElements.License).Concat(filter.Ids("RobotLicense")).ToList();
            if (licenseIds.Count > 0)
            {
                query = query.Where(u => licenseIds.Contains(u.RobotLicenseId));
            }

            var term = filter.Term();
            if (term != null)
            {
                query = query.Where(u => (u.RobotLicense.Name != null && u.RobotLicense.Name.ToLower().Contains(term))
                                         || u.RobotLicense.LicenseUid.ToLower().Contains(term)
                                         || (u.LicenseRequester != null && u.LicenseRequester.ToLower().Contains(term))
                                         || (u.WorkDefinition != null && u.WorkDefinition.Name.ToLower().Contains(term)));
            }

            // The fallback order is newest start first with Id breaking ties, which keeps paging
            // stable when start times match.
            var rows = await query.Sort(sorters, Columns, "UtilizeStartTime descending, Id descending").Page(skip, take)
                .Include(u => u.RobotLicense).Include(u => u.WorkDefinition).ToListAsync();
            // Subtracting the offset shifts each time to the client's zone: an offset of -120
            // turns 10:00 into 12:00.
            var items = rows.Select(u => new LicenseUtilizationListItem
            {
                Id = u.Id,
                LicenseName = u.RobotLicense.DisplayName,
                LicenseUID = u.RobotLicense.LicenseUid,
                WorkDefentionName = u.WorkDefinition?.Name!,
                UserID = u.UserId!,
                LicenseRequester = u.LicenseRequester!,
                UtilizeStartTime = u.UtilizeStartTime.AddMinutes(-timeZoneOffset),
                UtilizeEndTime = u.UtilizeEndTime?.AddMinutes(-timeZoneOffset),
            }).ToList();
            // query still lacks Sort and Page, so the total counts every matching row, not just
            // this page.
            return new ListItemsResult<LicenseUtilizationListItem> { Items = items, Total = await query.LongCountAsync() };
        });
    }

    public async IAsyncEnumerable<LicenseUtilizationListItem> StreamAsync(LicenseUtilizationListFilter? filter,
        IEnumerable<ListSortingModel>? sorters, int timeZoneOffset)
    {
        const int batch = 500;
        // The sorters are materialized once so each batch reuses the same list.
        var sorting = sorters?.ToList();
        for (var skip = 0; ; skip += batch)
        {
            var page = await ListAsync(filter, sorting, timeZoneOffset, skip, batch);
            foreach (var item in page.Items)
            {
                yield return item;
            }

            // A short page ends the stream: 1200 rows come as 500, 500 and 200; with exactly 1000
            // a further empty call is made before it stops.
            if (page.Items.Count < batch)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Passes the current user into the query and throws ItemNotFoundException when no licence has
    /// the uid.
    /// </summary>
    public async Task<RobotLicense> GetLicenseByUid(string licenseUid) =>
        await _database.QuerySingleAsync<RobotLicense>(q => q.FirstOrDefaultAsync(l => l.LicenseUid == licenseUid), user: _user)
        ?? throw new ItemNotFoundException($"Robot license {licenseUid} not found");
}
