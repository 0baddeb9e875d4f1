/*
 * Lists custom event types in one user-scoped query. The search term is matched against name,
 * display name and description. The AccessGroup filter is mapped to AccessGroupId, and sorting
 * defaults to Name ascending. The rows are projected to list items and paged in the database.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Core.Data.Models;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Custom event types of the user's access groups.
/// </summary>
public class CustomEventTypeListService : ICustomEventTypeListService
{
    /// <summary>
    /// The AccessGroup filter compares group ids, while sorting on the same key uses the group name
    /// through the map built in the Sort call.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AccessGroup"] = "AccessGroupId",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public CustomEventTypeListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public Task<ListItemsResult<EventTypeListItem>> ListAsync(EventTypeListFilter? filter, IEnumerable<ListSortingModel>? sorters,
        int skip, int take, CancellationToken cancellationToken) =>
        _database.QueryAsync<CustomEventType, ListItemsResult<EventTypeListItem>>(q => q
                .Search(filter?.SearchTerm, t => t.Name, t => t.DisplayName, t => t.Description)
                .Filter(filter, Fields)
                .Sort(sorters, "Name", false, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["AccessGroup"] = "AccessGroup.Name" })
                .Select(t => new EventTypeListItem
                {
                    Id = t.Id,
                    Name = t.Name,
                    Description = t.Description!,
                    IsActive = t.IsActive,
                    AccessGroup = t.AccessGroup != null ? new IdNameItem(t.AccessGroup.Id, t.AccessGroup.Name) : null!,
                })
                .ToPageAsync(skip, take),
            user: _user, cancellationToken: cancellationToken);
}
