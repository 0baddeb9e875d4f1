/*
 * Builds the paged robot licence list for the current user and streams it in batches. ListAsync
 * narrows the licences in the database by expiry, access group and search term, then sorts and
 * pages them. It then works out each row's status with the licence manager and whether the licence
 * is free from the loaded utilizations. When custom filters are present the database page is not
 * cut, and filtering and paging happen on the built rows instead. StreamAsync calls ListAsync
 * repeatedly, so it shares all of these rules.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Utilities.QLicenseCore;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The robot licence list. The status of each licence comes from reading it with the licence
/// library, so the list shows what the licence checks decide.
/// </summary>
public class RobotService : IRobotService
{
    /// <summary>
    /// Maps the sort field names a client sends, compared without case, to entity property names;
    /// for example "AccessGroup" sorts by AccessGroupId.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Id",
        ["Name"] = "Name",
        ["LicenseUID"] = "LicenseUid",
        ["LicenseType"] = "LicenseType",
        ["ExpirationDateStart"] = "ExpirationDateStart",
        ["ExpirationDateEnd"] = "ExpirationDateEnd",
        ["AccessGroup"] = "AccessGroupId",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ICompetitiveLicenseManager _licenseManager;

    public RobotService(IMasterDatabaseFactory database, IMasterUser user, ICompetitiveLicenseManager licenseManager)
    {
        _database = database;
        _user = user;
        _licenseManager = licenseManager;
    }

    /// <summary>
    /// Without <paramref name="showAllLicenses"/>, only the licences not yet expired. The custom filters
    /// (name, status, type, free, access group, dates) apply to the rows, whose status and freedom are
    /// worked out here, so with such filters the page is cut after them.
    /// </summary>
    public async Task<ListItemsResult<RobotListItem>> ListAsync(bool showAllLicenses, RobotListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Taken once so every row is compared with the same instant.
        var now = DateTime.UtcNow;
        // True only when filters exist and hold at least one custom filter; a null filters object
        // gives false.
        var filtered = filters?.CustomFilters.Count > 0;
        var (licenses, total, groups) = await _database.QueryAsync<RobotLicense, (List<RobotLicense>, long, Dictionary<long, string>)>(async query =>
        {
            if (!showAllLicenses)
            {
                query = query.Where(l => l.ExpirationDateEnd >= now);
            }

            var accessGroups = filters.Ids("AccessGroup");
            if (accessGroups.Count > 0)
            {
                // Licences without an access group drop out once any group is chosen.
                query = query.Where(l => l.AccessGroupId != null && accessGroups.Contains(l.AccessGroupId.Value));
            }

            var term = filters.Term();
            if (term != null)
            {
                query = query.Where(l => (l.Name != null && l.Name.ToLower().Contains(term)) || l.LicenseUid.ToLower().Contains(term));
            }

            // Sorts by the mapped columns, falling back to expiry date and then id. Utilizations
            // are included because IsFree reads them in memory. With custom filters, skip and take
            // of zero are passed and the requested page is applied later.
            var page = await query.Sort(sorters, Columns, "ExpirationDateEnd, Id").Page(filtered ? 0 : skip, filtered ? 0 : take).Include(l => l.Utilizations).ToListAsync();
            // Only the groups on this page are looked up, in one query, to name the rows.
            var groupIds = page.Where(l => l.AccessGroupId.HasValue).Select(l => l.AccessGroupId!.Value).Distinct().ToList();
            // The count runs on the unpaged query with the database filters, so it is the total
            // before custom filters.
            return (page, await query.LongCountAsync(), await _database.QueryAsync<AccessGroup, Dictionary<long, string>>(
                q => q.Where(g => groupIds.Contains(g.Id)).ToDictionaryAsync(g => g.Id, g => g.Name)));
        }, user: _user);

        // The status is what the licence manager reports for the stored text, or for an empty
        // string when none is stored. A licence with no utilizations, or only ended ones, is free.
        // A row whose group is missing from the lookup gets a null AccessGroup.
        var items = licenses.Select(l => new RobotListItem
        {
            Id = l.Id,
            Name = l.DisplayName,
            LicenseUID = l.LicenseUid,
            LicenseType = l.LicenseType.ToString(),
            LicenseStatus = _licenseManager.ValidateRobotLicense(l.License ?? string.Empty).Status.ToString(),
            IsFree = l.Utilizations.All(u => u.UtilizeEndTime != null),
            ExpirationDateStart = l.ExpirationDateStart,
            ExpirationDateEnd = l.ExpirationDateEnd,
            AccessGroup = l.AccessGroupId is { } id && groups.TryGetValue(id, out var name) ? new IdNameItem(id, name) : null!,
        }).ToList();
        if (filtered)
        {
            // The status and type choices come as the members' numbers or names; the row holds the name.
            foreach (var filter in filters!.CustomFilters.Where(f => f.Value != null))
            {
                // A filter value such as ["a", "b"] has its brackets, spaces and quotes stripped,
                // and each piece is parsed into the enum without regard to case. Parsed pieces are
                // replaced by the member name, other pieces stay as given, and all are joined
                // again with commas.
                var type = filter.FieldId == nameof(RobotListItem.LicenseStatus) ? typeof(LicenseStatus)
                    : filter.FieldId == nameof(RobotListItem.LicenseType) ? typeof(LicenseTypes) : null;
                filter.Value = type == null ? filter.Value : string.Join(",", filter.Value.Trim('[', ']').Split(',')
                    .Select(v => v.Trim().Trim('"')).Select(v => Enum.TryParse(type, v, true, out var member) ? member!.ToString() : v));
            }

            // Filters the built rows in memory and only then applies skip and take to them.
            return await items.AsQueryable().Filter(filters).ToPageAsync(skip, take);
        }

        // Without custom filters the rows already form the page, and total is the database count.
        return new ListItemsResult<RobotListItem> { Items = items, Total = total };
    }

    public async IAsyncEnumerable<RobotListItem> StreamAsync(bool showAllLicenses, RobotListFilter? filters, ListSortingModel[] sorters)
    {
        // Each call asks for 500 rows, and a short page ends the stream. With 1200 rows the calls
        // return 500, 500 and 200; with exactly 1000 a third call returns none and stops it.
        const int batch = 500;
        for (var skip = 0; ; skip += batch)
        {
            var page = await ListAsync(showAllLicenses, filters, sorters, skip, batch);
            foreach (var item in page.Items)
            {
                yield return item;
            }

            if (page.Items.Count < batch)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Counts every licence the user can see, expired ones included, unlike ListAsync without
    /// showAllLicenses.
    /// </summary>
    public Task<int> GetCountAsync() => _database.CountAsync<RobotLicense>(_ => true, _user);
}
